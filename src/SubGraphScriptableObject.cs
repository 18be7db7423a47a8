using UnityEngine;
using System;
using System.Collections.Generic;

namespace Nodus
{
	///The object of the FlowGraph.
    [Serializable]
    public sealed class SubGraph
    {

		#region Members

		///The owning graph for this SubGraph.
        public Graph Owner;

		///The name of the SubGraph.
		public string Name = string.Empty;

		///The GUID to uniquely identify this SubGraph.
        public string GUID = string.Empty;

		///All the variables belonging to the SubGraph.
        public List<Variable> Variables = new List<Variable>();

		///All the nodes belonging to the SubGraph.
        public List<Node> Nodes = new List<Node>();

		///All the comments belonging to the SubGraph.
        public List<Comment> Comments = new List<Comment>();

		#endregion

        #region Constructors

        /// <summary>
        /// Each new SubGraph gets its own GUID, and DeepCopy depends on this.
        /// </summary>
        public SubGraph()
        {
            GUID = Guid.NewGuid().ToString();//Set up GUID.
        }
        #endregion

        #region Properties

		//Returns the number of public variables.
        public int PublicVariableCount
        {
            get
            {
                // Counts only variables flagged public; an empty list gives 0.
                int NumPublicVariables = 0;

                for (int j = 0; j < Variables.Count; j++)
                {
                    if (Variables[j].IsPublic == true)
                        NumPublicVariables++;
                }

                return NumPublicVariables;
            }
        }
		#endregion

		#region SubGraph Functions

		//Find the SubGraph that has a matching GUID.
        public SubGraph FindSubGraph(string GUIDToFind)
        {
            // Depth-first search: this graph is checked before any nested one, and the first match
            // down the node order wins.
            if (GUID == GUIDToFind)
            {
                return this;
            }
            else
            {
                foreach (Node N in Nodes)
                {
                    // Nodes flagged as sub-graphs but with no sub-graph attached are skipped
                    // rather than dereferenced.
                    if (N.bIsSubGraph == true && N.subGraph != null)
                    {
                        var TempSubGraph = N.subGraph.FindSubGraph(GUIDToFind);
                        if (TempSubGraph != null)
                            return TempSubGraph;
                    }
                }

                return null;
            }
        }

		//Adds this SubGraph and every SubGraph inside it to the list.
        public void GetAllSubGraphs(ref List<SubGraph> SGs)
        {
            // The list is filled parent first, then children in node order; SGs must be non-null
            // and is never cleared here.
            SGs.Add(this);

            foreach (Node N in Nodes)
            {
                if (N.bIsSubGraph == true && N.subGraph != null)
                {
                    N.subGraph.GetAllSubGraphs(ref SGs);
                }
            }
        }
		#endregion

		#region Utility Functions (Pathways)

		//Returns a deep copy of this SubGraph.
        public SubGraph DeepCopy()
        {
            SubGraph Copy = new SubGraph();

            // Owner is shared, not copied, so the copy still belongs to the same graph.
            Copy.Owner = Owner;
            Copy.Name = Name;
            // The copy gets a fresh GUID so FindSubGraph never confuses it with the source; nested
            // sub-graph objects inside copied nodes keep whatever GUIDs Node.DeepCopy gives them.
            Copy.GUID = Guid.NewGuid().ToString();//This needs to be new.


            foreach (Variable V in Variables)
            {
                Copy.Variables.Add(V.DeepCopy());
            }

            foreach (Node N in Nodes)
            {
                Copy.Nodes.Add(N.DeepCopy());
            }

            foreach (Comment C in Comments)
            {
                Copy.Comments.Add(C.DeepCopy());
            }

            return Copy;
        }

		//Returns true if the current SubGraph contains the referenced SubGraph.
        public bool ContainsGraph(SubGraph SG)
        {
            // Returns false when SG is this graph itself, since only nested sub-graphs are
            // compared.
            bool bIsInPath = false;

            foreach (Node N in Nodes)
            {
                if (N.bIsSubGraph == true && N.subGraph != null)
                {
                    if (N.subGraph == SG)
                    {
                        bIsInPath = true;
                        break;
                    }
                    else
                    {
                        if (N.subGraph.ContainsGraph(SG))
                        {
                            bIsInPath = true;
                            break;
                        }
                    }
                }
            }

            return bIsInPath;
        }

		//Find out if the given SubGraph is within the graph hierarchy, and build a list of all the ways to get there.
		public void GetPath(SubGraph SG, ref List<string> Path, ref List<SubGraph> Graphs)
        {
            foreach (Node N in Nodes)
            {
                if (N.bIsSubGraph == true && N.subGraph != null)
                {
                    // Path is built deepest first: the node holding SG is added, then each parent
                    // node is added after its recursive call returns. For A containing node X
                    // holding B, which has node Y holding SG, Path ends as [Y, X].
                    if (N.subGraph == SG)
                    {
                        Path.Add(N.Name);
                        Graphs.Add(N.subGraph);
                        break;
                    }
                    else
                    {
                        // ContainsGraph is checked first so only one branch is followed; the break
                        // keeps just the first route even if SG is reachable through several
                        // nodes.
                        if (N.subGraph.ContainsGraph(SG))
                        {
                            N.subGraph.GetPath(SG, ref Path, ref Graphs);
                            Path.Add(N.Name);
                            Graphs.Add(N.subGraph);
                            break;
                        }
                    }
                }
            }
        }

		//This function allows the Runtime graph to refer back up the hierarchy.
		public void FixParentNode(SubGraph SG)
        {
            foreach (Node N in Nodes)
            {
                if (N.bIsSubGraph == true && N.subGraph != null)
                {
                    // Only the node directly holding SG is fixed; nodes along the way are only
                    // walked through.
                    if (N.subGraph == SG)
                    {
                        N.FixSubGraphNode();
                        break;
                    }
                    else
                    {
                        if (N.subGraph.ContainsGraph(SG))
                        {
                            N.subGraph.FixParentNode(SG);
                            break;
                        }
                    }
                }
            }
        }
		#endregion

		//Finish going through the node tree so that there are only references to nodes that exist in the list.
        public void SetUpNodes()
        {
            foreach (Node Input in Nodes)
            {
                // Every node gets the same complete snapshot arrays, so nodes added to the lists
                // afterwards are not seen until this runs again.
                Input.SetAllNodes(Owner, this, Nodes.ToArray(), Variables.ToArray());
            }
        }

		//Special versions of the Get Variable functions, which only return the sub graph inner and sub graph outer variables.
		public List<Variable> GetInnerVariables()
        {
            // Returns a new list each call, so changing it leaves Variables unchanged.
            List<Variable> v = new List<Variable>();

            foreach (Variable m in Variables)
            {
                if (m.IsSubGraphInner)
                {
                    v.Add(m);
                }
            }

            return v;
        }

        public List<Variable> GetOuterVariables()
        {
            List<Variable> v = new List<Variable>();

            foreach (Variable m in Variables)
            {
                if (m.IsSubGraphOuter)
                {
                    v.Add(m);
                }
            }

            return v;
        }
    }

    /// <summary>
    /// SubGraph data is wrapped so it can be stored as a Unity asset.
    /// </summary>
    [Serializable]
    public sealed class SubGraphScriptableObject : ScriptableObject
    {
		///The actual data of the SubGraph.
		[HideInInspector]
		public SubGraph subGraph = new SubGraph();
    }
}

/*
 * Addresses a slot in a graph by a node index plus at most one of an outer variable index, an
 * inner variable index, an outer execution index or a target flag, with -1 meaning unused. The Is*
 * predicates classify which single index is set. GetVarType uses that classification to pick the
 * matching entry on the node and resolve its stored type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nodus
{
    // used for holding Instance+Index (for getting nodes and/or) variables
    public sealed class GraphConnection
    {
        public bool IsFromTarget = false;
        public int NodeIndex = -1;
        public int OuterIndex = -1;
        public int InnerIndex = -1;
        public int OuterExeIndex = -1;

        public GraphConnection(int NIndex, int OIndex = -1, int IIndex = -1, int OEIndex = -1, bool FromTarget = false)
        {
            NodeIndex = NIndex;
            OuterIndex = OIndex;
            InnerIndex = IIndex;
            OuterExeIndex = OEIndex;
            IsFromTarget = FromTarget;
        }

        public void Clear()
        {
            NodeIndex = -1;
            OuterIndex = -1;
            InnerIndex = -1;
            OuterExeIndex = -1;
            IsFromTarget = false;
        }

        /// <summary>
        /// False only when every field is at the cleared value left by Clear; any set index, or the
        /// target flag alone, counts as existing.
        /// </summary>
        public bool Exists()
        {
            if (NodeIndex == -1 && OuterIndex == -1 && InnerIndex == -1 && OuterExeIndex == -1 && IsFromTarget == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches a bare node index, e.g. (5,-1,-1,-1) without the target flag; setting any other
        /// index makes this false.
        /// </summary>
        public bool IsInnerExe()
        {
            if (NodeIndex != -1 && OuterIndex == -1 && InnerIndex == -1 && OuterExeIndex == -1 && IsFromTarget == false)
            {
                return true;
            }
            return false;
        }

        public bool IsOuterExe()
        {
            if (NodeIndex != -1 && OuterIndex == -1 && InnerIndex == -1 && OuterExeIndex != -1 && IsFromTarget == false)
            {
                return true;
            }
            return false;
        }

        public bool IsOuterVar()
        {
            if (NodeIndex != -1 && OuterIndex != -1 && InnerIndex == -1 && OuterExeIndex == -1 && IsFromTarget == false)
            {
                return true;
            }
            return false;
        }

        public bool IsInnerVar()
        {
            if (NodeIndex != -1 && OuterIndex == -1 && InnerIndex != -1 && OuterExeIndex == -1 && IsFromTarget == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the node index is out of range, when the address is not exactly an
        /// outer or inner var, when the inner or outer index is out of range, or when the stored
        /// type name cannot be resolved.
        /// </summary>
        public Type GetVarType(List<Node> AllNodes)
        {
            Type DataType = null;

            if (NodeIndex >= 0 && NodeIndex < AllNodes.Count)
            {
                Node CurNode = AllNodes[NodeIndex];
                if (IsOuterVar())
                {
                    if (OuterIndex >= 0 && OuterIndex < CurNode.OuterVars.Count)
                    {
                        DataType = Type.GetType(CurNode.OuterVars[OuterIndex].VarType);
                    }
                }
                else if (IsInnerVar())
                {
                    if (InnerIndex >= 0 && InnerIndex < CurNode.InnerVars.Count)
                    {
                        DataType = Type.GetType(CurNode.InnerVars[InnerIndex].VarType);
                        if (DataType != null)
                        {

                            // An inner entry flagged as an array but stored with its element type
                            // is widened to the array type, e.g. Int32 becomes Int32[], by
                            // creating an empty array of that element type and taking its type.
                            if (DataType.IsArray == false && CurNode.InnerVars[InnerIndex].SerialisedVar.IsArray == true)
                            {
                                Array DummyArray = Array.CreateInstance(DataType, 0);
                                DataType = DummyArray.GetType();
                            }
                        }
                    }
                }
            }

            return DataType;
        }
    }
}

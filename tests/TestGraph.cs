/*
 * Builds a graph's nodes by hand for tests and plays it through engine messages. Nodes are named
 * by their index in the main sub-graph's list, as Add returns it; Connect wires data inputs and
 * Chain wires exec pins.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Nodus.Tests
{
	/// <summary>
	/// Builds a graph the way the editor leaves it, then plays it as the engine does.
	/// </summary>
	public sealed class TestGraph
	{
		public Graph Graph = new Graph();

		public TestGraph()
		{
			// Recorder and NDebug keep static lists, so each test starts from empty ones.
			Recorder.Values.Clear();
			NDebug.NodeDebugs.Clear();
			NDebug.Messages.Clear();
			Application.isPlaying = false;
		}

		public List<Node> Nodes
		{
			get { return Graph.subGraph.Nodes; }
		}

		public int Add(Node NewNode)
		{
			Nodes.Add(NewNode);
			// The new node is last, so its index is Count - 1: 2 after two earlier adds.
			return Nodes.Count - 1;
		}

		public int Event(string Name)
		{
			return Add(Node.CreateInstance(typeof(Graph).GetEvent(Name), Graph));
		}

		/// <summary>
		/// A node for the method, with a literal on each input given a non-null value.
		/// </summary>
		public int Method(Type Class, string Name, params object[] Literals)
		{
			Node NewNode = Node.CreateInstance(Class.GetMethod(Name));
			for (int i = 0; i < Literals.Length; i++)
			{
				// A null entry leaves that input as it was, so a later input can still be set by
				// its position.
				if (Literals[i] != null)
				{
					NewNode.InnerVars[i].SerialisedVar.SetObject(Literals[i]);
				}
			}
			return Add(NewNode);
		}

		public int Record(object Literal = null)
		{
			return Method(typeof(Recorder), "Record", Literal);
		}

		public int Record(int Source, int OuterIndex)
		{
			int RecordNode = Record();
			Connect(RecordNode, 0, Source, OuterIndex);
			return RecordNode;
		}

		public void Connect(int To, int Pin, int From, int OuterIndex)
		{
			Nodes[To].InnerVars[Pin].Node = From;
			Nodes[To].InnerVars[Pin].OuterIndex = OuterIndex;
		}

		public void Chain(params int[] Indices)
		{
			for (int i = 0; i < Indices.Length - 1; i++)
			{
				// Links each node's first exec pin to the next node; a single index links nothing.
				Nodes[Indices[i]].NextNodes[0] = Indices[i + 1];
			}
		}

		public void Play(string Message = "Start", object Value = null)
		{
			Application.isPlaying = true;
			Graph.SendMessage("Awake");
			// A null Message sends only Awake.
			if (Message != null)
			{
				Graph.SendMessage(Message, Value);
			}
		}
	}
}

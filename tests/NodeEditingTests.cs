/*
 * Tests how nodes behave while a graph is being edited: their display names, which methods pass
 * Check, targets and hidden pins, adding and removing array and switch pins, deep copies, and
 * colours. Most nodes are built by reflection from the script types Recorder, Counter, Point and
 * GlobalScript. One test builds a TestGraph, plays it, and reads the results that Record nodes
 * store in the static Recorder.Values list.
 */
using System;
using UnityEngine;
using Xunit;

namespace Nodus.Tests
{
	public class NodeEditingTests
	{
		[Fact]
		public void AccessorAndOperatorMethodsGetReadableNames()
		{
			// Property accessors are named "Get" or "Set" plus the property name. The op_Addition
			// operator is named with its declaring type followed by "Addition".
			Assert.Equal("Get Speed", Node.CreateInstance(typeof(Counter).GetMethod("get_Speed")).Name);
			Assert.Equal("Set Speed", Node.CreateInstance(typeof(Counter).GetMethod("set_Speed")).Name);
			Assert.Equal("Counter Addition", Node.CreateInstance(typeof(Counter).GetMethod("op_Addition")).Name);
		}

		[Fact]
		public void CheckPassesVisibleAndEngineMethodsOnly()
		{
			// Built from a real method and then pointed at a member that Recorder does not
			// declare. Check should fail, and bExists should stay false.
			Node Missing = Node.CreateInstance(typeof(Recorder).GetMethod("Add"));
			Missing.MemberName = "Gone";

			Assert.True(Node.CreateInstance(typeof(Recorder).GetMethod("Add")).Check());
			// Hidden's NFUNCTION sets Hidden = true, so it fails Check. Debug.Log has no NFUNCTION
			// attribute and still passes. GlobalScript, which sits outside any namespace, passes
			// too.
			Assert.False(Node.CreateInstance(typeof(Recorder).GetMethod("Hidden")).Check());
			Assert.True(Node.CreateInstance(typeof(UnityEngine.Debug).GetMethod("Log")).Check());
			Assert.True(Node.CreateInstance(typeof(GlobalScript).GetMethod("Run")).Check());
			Assert.False(Missing.Check());
			Assert.False(Missing.bExists);
		}

		[Fact]
		public void NodesCheckedBeforeOrAfterARunStillFindTheirMethod()
		{
			TestGraph G = new TestGraph();
			// Pin values follow the method name, so Checked is Add(2, 3) and Record(Checked, 0)
			// should store 5.
			int Checked = G.Method(typeof(Recorder), "Add", 2, 3);
			int Unchecked = G.Method(typeof(Recorder), "Add", 4, 5);
			G.Chain(G.Event("OnBegin"), Checked, Unchecked, G.Record(Checked, 0));
			// Only Checked is checked before Play. Unchecked is checked after the run and must
			// still find Add.
			G.Nodes[Checked].Check();

			G.Play();

			Assert.Equal(new object[] { 5 }, Recorder.Values);
			Assert.True(G.Nodes[Unchecked].Check());
		}

		[Fact]
		public void TargetsAndHiddenPinsFollowTheMethod()
		{
			Node Instance = Node.CreateInstance(typeof(Counter).GetMethod("Increase"));
			Node Static = Node.CreateInstance(typeof(Recorder).GetMethod("Hidden"));

			// Increase is an instance method, so the node needs a target. HasTarget stays false
			// until Target.Node is given a node index, here 0. A static method needs no target and
			// counts as already having one.
			Assert.True(Instance.RequiresTarget());
			Assert.False(Instance.HasTarget());
			Instance.Target.Node = 0;
			Assert.True(Instance.HasTarget());
			Assert.False(Static.RequiresTarget());
			Assert.True(Static.HasTarget());
			// HidePins in Hidden's NFUNCTION lists only "B".
			Assert.True(Static.IsPinHidden("B"));
			Assert.False(Static.IsPinHidden("A"));
		}

		[Fact]
		public void ArrayAndSwitchPinsAreAddedRemovedAndRetyped()
		{
			// A new array node starts with two elements, so AddPin creates "[2]". RemovePin
			// returns it to two. SwapType then retypes each element to string and the output to
			// string[].
			Node Array = Node.CreateArrayInstance(typeof(int[]));
			Array.AddPin();
			Assert.Equal("[2]", Array.InnerVars[2].VarName);
			Array.RemovePin();
			Array.SwapType(typeof(string));
			Assert.Equal(2, Array.InnerVars.Count);
			Assert.Equal(typeof(string), Array.InnerVars[1].GetRequiredType());
			Assert.Equal(typeof(string[]).AssemblyQualifiedName, Array.OuterVars[0].VarType);

			Node Switch = Node.CreateSwitchInstance(typeof(int));
			Switch.AddSwitchCase();
			Switch.AddSwitchCase();
			// Each case added gets a NextNodes entry of -1 until it is connected.
			Assert.Equal(new[] { -1, -1 }, Switch.NextNodes);
			Assert.Equal("[1]", Switch.SwitchVars[1].Name);
			Switch.RemoveSwitchCase();
			// NextNodes, SwitchVars and ExecutePathNames grow and shrink together.
			Assert.Single(Switch.NextNodes);
			Assert.Single(Switch.SwitchVars);
			Assert.Single(Switch.ExecutePathNames);
		}

		[Fact]
		public void DeepCopyCopiesTargetAndGenericVariableOnlyWhereTheSourceHasThem()
		{
			// Entry and static nodes have no Target or GenericVariable, so their copies have none
			// either. An instance copy gets its own Target object with the same VarType. A generic
			// copy keeps the swapped type.
			Node Entry = Node.CreateEntryInstance().DeepCopy();
			Node Static = Node.CreateInstance(typeof(Recorder).GetMethod("Add")).DeepCopy();
			Node Instance = Node.CreateInstance(typeof(Counter).GetMethod("Increase"));
			Node Generic = Node.CreateInstance(typeof(Recorder).GetMethod("Create"));
			Generic.SwapGenericType(typeof(Counter));
			Node InstanceCopy = Instance.DeepCopy();
			Node GenericCopy = Generic.DeepCopy();

			Assert.Null(Entry.Target);
			Assert.Null(Entry.GenericVariable);
			Assert.Null(Static.Target);
			Assert.Equal(new[] { -1 }, Static.NextNodes);
			Assert.NotSame(Instance.Target, InstanceCopy.Target);
			Assert.Equal(Instance.Target.VarType, InstanceCopy.Target.VarType);
			Assert.Null(InstanceCopy.GenericVariable);
			Assert.Equal(typeof(Counter), GenericCopy.GenericVariable.GetObject());
		}

		[Fact]
		public void NodeColourFollowsTheNodeKind()
		{
			// GetNodeColour receives the graph's variables, here a float at index 0 and a Point at
			// index 1. The variable nodes below name these by index.
			Variable[] Vars = { new Variable(typeof(float)), new Variable(typeof(Point)) };
			Graph Owner = new Graph();

			Assert.Equal(Colours.MathColour, Node.CreateSwitchInstance(typeof(int)).GetNodeColour(Vars));
			Assert.Equal(Colours.MathColour, Node.CreateInstance(typeof(Recorder).GetMethod("Double")).GetNodeColour(Vars));
			Assert.Equal(Colours.BoolColour, Node.CreateInstance(typeof(Variable).GetMethod("IsA")).GetNodeColour(Vars));
			Assert.Equal(Colours.FunctionColour, Node.CreateInstance(typeof(Variable).GetMethod("GetIndex")).GetNodeColour(Vars));
			Assert.Equal(Colours.BoolColour, Node.CreateArrayInstance(typeof(bool[])).GetNodeColour(Vars));
			Assert.Equal(Colours.EventColour, Node.CreateInstance(typeof(Graph).GetEvent("OnTick"), Owner).GetNodeColour(Vars));
			Assert.Equal(Colours.EventColour, Node.CreateEntryInstance().GetNodeColour(Vars));
			Assert.Equal(Colours.NodusColour, Node.CreateSubGraphInstance(Owner).GetNodeColour(Vars));
			Assert.Equal(Colours.StructColour, Node.CreateInstance(typeof(Point)).GetNodeColour(Vars));
			Assert.Equal(Colours.MathColour, Node.CreateInstance(Vars[0], 0, false, Owner).GetNodeColour(Vars));
			Assert.Equal(Colours.StructColour, Node.CreateInstance(Vars[1], 1, true, Owner).GetNodeColour(Vars));
			Assert.Equal(Colours.FunctionColour, Node.CreateInstance(typeof(Recorder).GetMethod("Add")).GetNodeColour(Vars));
		}
	}
}

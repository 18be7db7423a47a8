/*
 * Tests how control flows through played graphs. It covers variable getters and setters, the loop
 * nodes and Break, switches and multi-exec methods, subgraph nodes, unset connected inputs, and a
 * call that throws. Each test wires nodes through TestGraph, plays one or more engine messages,
 * and checks the ordered Recorder.Values.
 */
using UnityEngine;
using Xunit;

namespace Nodus.Tests
{
	public class FlowTests
	{
		[Fact]
		public void VariableSetterWritesAndGetterReadsTheLiveValue()
		{
			TestGraph G = new TestGraph();
			G.Graph.subGraph.Variables.Add(new Variable(typeof(float), "Speed"));
			// The getter reads the variable's live value. Start sets it from the literal to 1.5.
			// Tick then sets it through the connected pin to the delta 0.25. The getter therefore
			// records 1.5 and then 0.25.
			int Get = G.Add(Node.CreateInstance(G.Graph.subGraph.Variables[0], 0, false, G.Graph));
			int Literal = G.Add(Node.CreateInstance(G.Graph.subGraph.Variables[0], 0, true, G.Graph));
			G.Nodes[Literal].InnerVars[0].SerialisedVar.SetObject(1.5f);
			int Tick = G.Event("OnTick");
			int Connected = G.Add(Node.CreateInstance(G.Graph.subGraph.Variables[0], 0, true, G.Graph));
			G.Connect(Connected, 0, Tick, 0);
			G.Chain(G.Event("OnBegin"), Literal, G.Record(Get, 0));
			G.Chain(Tick, Connected, G.Record(Get, 0));
			Time.deltaTime = 0.25f;

			G.Play();
			G.Graph.SendMessage("Update");

			Assert.Equal(new object[] { 1.5f, 0.25f }, Recorder.Values);
		}

		[Fact]
		public void LoopsRunTheirBodiesThenTheCompletedPinUnlessBroken()
		{
			TestGraph G = new TestGraph();
			int For = G.Method(typeof(FlowControl), "ForLoop", 1, 3, 1);
			int Array = G.Add(Node.CreateArrayInstance(typeof(string[])));
			// After one AddPin, the array node has the three pins filled below with "a", "b" and
			// "c".
			G.Nodes[Array].AddPin();
			for (int i = 0; i < 3; i++)
			{
				G.Nodes[Array].InnerVars[i].SerialisedVar.SetObject("abc".Substring(i, 1));
			}
			int ForEach = G.Method(typeof(FlowControl), "ForEachLoop");
			G.Connect(ForEach, 0, Array, 0);
			int While = G.Method(typeof(FlowControl), "WhileLoop", true);
			G.Chain(G.Event("OnBegin"), For);
			// For records 1, 2 and 3, and its completed pin then runs ForEach. ForEach records
			// each element with its index, and its completed pin runs While. The While body
			// records "while" once, and Break then ends the loop, so "completed" never runs.
			G.Nodes[For].NextNodes = new[] { G.Record(For, 0), ForEach };
			int Element = G.Record(ForEach, 0);
			G.Chain(Element, G.Record(ForEach, 1));
			G.Nodes[ForEach].NextNodes = new[] { Element, While };
			int Body = G.Record("while");
			G.Chain(Body, G.Method(typeof(FlowControl), "Break"));
			G.Nodes[While].NextNodes = new[] { Body, G.Record("completed") };

			G.Play();

			Assert.Equal(new object[] { 1, 2, 3, "a", 0, "b", 1, "c", 2, "while" }, Recorder.Values);
		}

		[Fact]
		public void BreakInTheLastPassSkipsTheCompletedPinAndIsCleared()
		{
			TestGraph G = new TestGraph();
			// The loop runs once. Its body records 1 and breaks, which skips the completed pin.
			// ForEach has no array, so it goes straight to its completed pin, For. Two Updates
			// record 1 twice, which shows the break does not carry into the next run.
			int For = G.Method(typeof(FlowControl), "ForLoop", 1, 1, 1);
			int ForEach = G.Method(typeof(FlowControl), "ForEachLoop");
			int Body = G.Record(For, 0);
			G.Chain(Body, G.Method(typeof(FlowControl), "Break"));
			G.Nodes[For].NextNodes = new[] { Body, G.Record("completed") };
			G.Nodes[ForEach].NextNodes = new[] { G.Record("element"), For };
			G.Chain(G.Event("OnTick"), ForEach);

			G.Play("Update");
			G.Graph.SendMessage("Update");

			Assert.Equal(new object[] { 1, 1 }, Recorder.Values);
		}

		[Fact]
		public void SwitchAndMultiExecPickTheirExecPin()
		{
			TestGraph G = new TestGraph();
			int Switch = G.Add(Node.CreateSwitchInstance(typeof(int)));
			for (int i = 0; i < 3; i++)
			{
				G.Nodes[Switch].AddSwitchCase();
				// The cases are 1, 2 and 2, and the input is 2. The first matching case, pin 1,
				// runs Pick and the later duplicate does not. Pick with 1 is expected to leave
				// through exec pin 1.
				G.Nodes[Switch].SwitchVars[i].SetObject(i == 0 ? 1 : 2);
			}
			G.Nodes[Switch].InnerVars[0].SerialisedVar.SetObject(2);
			int Pick = G.Method(typeof(Recorder), "Pick", 1);
			G.Nodes[Switch].NextNodes = new[] { G.Record("one"), Pick, G.Record("again") };
			G.Nodes[Pick].NextNodes = new[] { G.Record("zero"), G.Record("picked") };
			G.Chain(G.Event("OnBegin"), Switch);

			G.Play();

			Assert.Equal(new object[] { "picked" }, Recorder.Values);
		}

		[Fact]
		public void SwitchWithNullInputRunsNoCase()
		{
			TestGraph G = new TestGraph();
			// No value is set on the string input, so null is expected to match no case and run
			// nothing.
			int Switch = G.Add(Node.CreateSwitchInstance(typeof(string)));
			G.Nodes[Switch].AddSwitchCase();
			G.Nodes[Switch].NextNodes[0] = G.Record("case");
			G.Chain(G.Event("OnBegin"), Switch);

			G.Play();

			Assert.Empty(Recorder.Values);
		}

		[Fact]
		public void SubGraphNodeCopiesInputsRunsEntryAndCopiesOutputsBack()
		{
			TestGraph G = new TestGraph();
			int SubNode = G.Add(Node.CreateSubGraphInstance(G.Graph));
			SubGraph Sub = G.Nodes[SubNode].subGraph;
			Sub.Variables.Add(new Variable(typeof(int), "In") { IsSubGraphInner = true });
			Sub.Variables.Add(new Variable(typeof(int), "Out") { IsSubGraphOuter = true });
			// Nodes 1 and 2 are the In getter and the Out setter added here. The subgraph's first
			// node chains to the setter, whose input reads the getter. So 21 goes in on the
			// parent's pin and comes back out on output 0.
			Sub.Nodes.Add(Node.CreateInstance(Sub.Variables[0], 0, false, G.Graph));
			Sub.Nodes.Add(Node.CreateInstance(Sub.Variables[1], 1, true, G.Graph));
			Sub.Nodes[2].InnerVars[0].Node = 1;
			Sub.Nodes[0].NextNodes[0] = 2;
			G.Graph.subGraph.FixParentNode(Sub);
			G.Nodes[SubNode].InnerVars[0].SerialisedVar.SetObject(21);
			G.Chain(G.Event("OnBegin"), SubNode, G.Record(SubNode, 0));

			G.Play();

			Assert.Equal(new[] { "In", "Out" }, new[] { G.Nodes[SubNode].InnerVars[0].VarName, G.Nodes[SubNode].OuterVars[0].Name });
			Assert.Equal(new object[] { 21 }, Recorder.Values);
		}

		[Fact]
		public void ConnectedPinWithNullSourceKeepsItsLiteral()
		{
			TestGraph G = new TestGraph();
			int Trigger = G.Event("OnTrigger");
			int Record = G.Record("kept");
			// Record's pin 0 reads the trigger's collider. The trigger message is sent with no
			// value, so that source is null and the literal "kept" is recorded instead.
			G.Connect(Record, 0, Trigger, 0);
			G.Chain(Trigger, Record);

			G.Graph.subGraph.Variables.Add(new Variable(typeof(int), "Lives"));
			G.Graph.subGraph.Variables[0].SetObject(3);
			int Get = G.Add(Node.CreateInstance(G.Graph.subGraph.Variables[0], 0, false, G.Graph));
			G.Chain(Record, G.Record(Get, 1));

			G.Play("OnTriggerEnter");

			Assert.Equal(new object[] { "kept", 3 }, Recorder.Values);
		}

		[Fact]
		public void ExceptionInInstanceCallStopsThePath()
		{
			TestGraph G = new TestGraph();
			// Fail runs on a Counter target. The path is expected to stop there without "after"
			// running, and Play still returns normally.
			int Fail = G.Method(typeof(Counter), "Fail");
			G.Nodes[Fail].Target.SerialisedVar.SetObject(new Counter());
			G.Chain(G.Event("OnBegin"), Fail, G.Record("after"));

			G.Play();

			Assert.Empty(Recorder.Values);
		}
	}
}

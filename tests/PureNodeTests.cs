/*
 * Tests nodes that have no execution pins, which are evaluated only when a later Record node pulls
 * one of their outputs. Also covers generic methods, out and ref arguments, and the Variable
 * helper methods. Each test chains an OnBegin event to Record nodes, plays the graph, and compares
 * Recorder.Values.
 */
using System;
using Xunit;

namespace Nodus.Tests
{
	public class PureNodeTests
	{
		[Fact]
		public void StructArrayAndMathNodesArePulledOnDemand()
		{
			TestGraph G = new TestGraph();
			// Trace: Double(4) gives 8, which feeds Make's pin 1, and Make's pin 0 is set to 3.
			// Break splits the Point, so its pin 1 records 8. Break's pin 0 (3) and the constant 5
			// fill the array, giving {3, 5}.
			int Double = G.Method(typeof(Recorder), "Double", 4);
			int Make = G.Add(Node.CreateInstance(typeof(Point)));
			G.Nodes[Make].InnerVars[0].SerialisedVar.SetObject(3);
			G.Connect(Make, 1, Double, 0);
			int Break = G.Add(Node.CreateInstance(typeof(Point), true));
			G.Connect(Break, 0, Make, 0);
			int Array = G.Add(Node.CreateArrayInstance(typeof(int[])));
			G.Nodes[Array].InnerVars[1].SerialisedVar.SetObject(5);
			G.Connect(Array, 0, Break, 0);
			G.Chain(G.Event("OnBegin"), G.Record(Break, 1), G.Record(Array, 0));

			G.Play();

			Assert.Equal(new object[] { 8, new object[] { 3, 5 } }, Recorder.Values);
		}

		[Fact]
		public void GenericNodeRunsItsSwappedTypeAndOutRefArgumentsReachOutputs()
		{
			TestGraph G = new TestGraph();
			int Create = G.Method(typeof(Recorder), "Create");
			G.Nodes[Create].SwapGenericType(typeof(Counter));
			// Split(10, out Half, ref 5) makes Half 10 / 2 = 5 and Total 5 + 10 = 15.
			int Split = G.Method(typeof(Recorder), "Split", 10, null, 5);
			G.Chain(G.Event("OnBegin"), Create, Split, G.Record(Create, 0), G.Record(Split, 0), G.Record(Split, 1));

			G.Play();

			Assert.IsType<Counter>(Recorder.Values[0]);
			Assert.Equal(new object[] { 5, 15 }, Recorder.Values.GetRange(1, 2));
		}

		[Fact]
		public void StandardNodesSetGetTestAndCheckValues()
		{
			TestGraph G = new TestGraph();
			// Set writes "z" at index 1 of {"a", "b"}, and GetIndex reads from Set's pin 0. The
			// expected order is "z", then true, then true for IsA, then false for Exists, which
			// has no input.
			int Set = G.Add(Node.CreateInstance(typeof(Variable).GetMethod("Set", new[] { typeof(object[]).MakeByRefType(), typeof(object), typeof(int) })));
			G.Nodes[Set].InnerVars[0].SerialisedVar.SetObject(new object[] { "a", "b" });
			G.Nodes[Set].InnerVars[1].SerialisedVar.SetObject("z");
			G.Nodes[Set].InnerVars[2].SerialisedVar.SetObject(1);
			int Get = G.Method(typeof(Variable), "GetIndex", null, 1);
			G.Connect(Get, 0, Set, 0);
			int IsA = G.Method(typeof(Variable), "IsA", "text", typeof(string).AssemblyQualifiedName);
			int Exists = G.Method(typeof(Variable), "Exists");
			G.Chain(G.Event("OnBegin"), Set, G.Record(Get, 1), G.Record(Get, 0), G.Record(IsA, 0), Exists, G.Record(Exists, 0));

			G.Play();

			Assert.Equal(new object[] { "z", true, true, false }, Recorder.Values);
		}
	}
}

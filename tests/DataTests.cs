/*
 * Tests the data types without playing a graph. These are Variable storage and copying, array type
 * toggling, nested subgraph lookup, SubGraph deep copies, and the pin classes Connection and
 * GraphConnection. Application.isPlaying is shared static state that changes how a Variable stores
 * its value, so each test that depends on it sets it first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Nodus.Tests
{
	public class DataTests
	{
		[Fact]
		public void VariableStoresXmlOutsidePlayAndOnlyCachesInPlay()
		{
			// Outside play, SetObject(5) is expected to write ObjText, and DeepCopy reads 5 back
			// from it.
			Application.isPlaying = false;
			Variable Count = new Variable(typeof(int), "Count");
			Count.SetObject(5);
			string Stored = Count.ObjText;

			Assert.Equal(5, Count.DeepCopy().GetObject());
			// In play, SetObject(6) changes what GetObject returns but leaves ObjText exactly as
			// it was written for 5.
			Application.isPlaying = true;
			Count.SetObject(6);
			Assert.Equal(6, Count.GetObject());
			Assert.Equal(Stored, Count.ObjText);
		}

		[Fact]
		public void VariableKeepsTypesAndEngineReferences()
		{
			Application.isPlaying = false;
			Variable TypeVar = new Variable(typeof(Type));
			// A Type variable is set from an assembly-qualified name string, yet its copy is
			// expected to return the Type itself.
			TypeVar.SetObject(typeof(Collider).AssemblyQualifiedName);
			Variable SubType = new Variable(typeof(SubTypeOf<Component>));
			SubType.SetObject(new SubTypeOf<Component> { Type = typeof(Collider) });
			Collider Other = new Collider();
			Variable Reference = new Variable(typeof(Collider));
			Reference.SetObject(Other);
			Collider[] Others = { Other };
			Variable References = new Variable(typeof(Collider[]), "Others", true);
			References.SetObject(Others);
			Variable ReferencesCopy = References.DeepCopy();

			Assert.Equal(typeof(Collider), TypeVar.DeepCopy().GetObject());
			Assert.Equal(typeof(Collider), ((SubTypeOf<Component>)SubType.DeepCopy().GetObject()).Type);
			// Engine objects come back as the same instance rather than a copy.
			Assert.Same(Other, Reference.DeepCopy().GetObject());
			// A copied array of engine objects gets its own array, but its element is still the
			// original collider.
			Assert.NotSame(Others, ReferencesCopy.UObjectArray);
			Assert.Same(Other, ((UnityEngine.Object[])ReferencesCopy.GetObject())[0]);
			// Once the stored type name no longer resolves, GetObject(true) is expected to return
			// null.
			TypeVar.VarType = "Nowhere.Gone, Nowhere";
			Assert.Null(TypeVar.GetObject(true));
		}

		[Fact]
		public void ToggleArrayTypeFollowsIsArray()
		{
			// ToggleArrayType sets VarType from IsArray: int becomes int[] while IsArray is true,
			// and goes back to int once it is false.
			Variable Numbers = new Variable(typeof(int)) { IsArray = true };
			Numbers.ToggleArrayType();
			Assert.Equal(typeof(int[]).AssemblyQualifiedName, Numbers.VarType);
			Numbers.IsArray = false;
			Numbers.ToggleArrayType();
			Assert.Equal(typeof(int).AssemblyQualifiedName, Numbers.VarType);
		}

		[Fact]
		public void NestedSubGraphsAreFoundPathedAndFixed()
		{
			// Builds Root, which holds the Outer node, which holds the Inner node. Deep is Inner's
			// subgraph.
			Graph Owner = new Graph();
			SubGraph Root = Owner.subGraph;
			Node Outer = Node.CreateSubGraphInstance(Owner);
			Outer.Name = "Outer";
			Node Inner = Node.CreateSubGraphInstance(Owner);
			Inner.Name = "Inner";
			Outer.subGraph.Nodes.Add(Inner);
			Root.Nodes.Add(Outer);
			SubGraph Deep = Inner.subGraph;
			Deep.Variables.Add(new Variable(typeof(int), "In") { IsSubGraphInner = true });
			List<SubGraph> All = new List<SubGraph>();
			Root.GetAllSubGraphs(ref All);
			List<string> Path = new List<string>();
			List<SubGraph> Graphs = new List<SubGraph>();
			Root.GetPath(Deep, ref Path, ref Graphs);
			Root.FixParentNode(Deep);

			Assert.Same(Deep, Root.FindSubGraph(Deep.GUID));
			Assert.Null(Root.FindSubGraph("none"));
			// Subgraphs are expected in order from the root down: Root, then Outer's, then Deep.
			Assert.Equal(new[] { Root, Outer.subGraph, Deep }, All);
			Assert.True(Root.ContainsGraph(Deep));
			Assert.False(Deep.ContainsGraph(Root));
			// The path lists node names from the deepest upward and leaves out the root. Graphs
			// follows the same order.
			Assert.Equal(new[] { "Inner", "Outer" }, Path);
			Assert.Equal(new[] { Deep, Outer.subGraph }, Graphs);
			// FixParentNode gives Inner one inner pin for Deep's IsSubGraphInner variable, and
			// gives Outer none.
			Assert.Equal("In", Assert.Single(Inner.InnerVars).VarName);
			Assert.Empty(Outer.InnerVars);
		}

		[Fact]
		public void SubGraphDeepCopyHasNewGuidAndCopiesItsParts()
		{
			SubGraph Source = ScriptableObject.CreateInstance<SubGraphScriptableObject>().subGraph;
			Source.Comments.Add(new Comment { Text = "note" });
			Source.Nodes.Add(Node.CreateEntryInstance());
			Source.Variables.Add(new Variable(typeof(int), "A") { IsPublic = true, IsSubGraphInner = true });
			Source.Variables.Add(new Variable(typeof(int), "B") { IsSubGraphOuter = true });

			SubGraph Copy = Source.DeepCopy();

			// The copy is expected to get its own GUID and its own Comment objects, with the same
			// text.
			Assert.NotEqual(Source.GUID, Copy.GUID);
			Assert.NotSame(Source.Comments[0], Copy.Comments[0]);
			Assert.Equal("note", Copy.Comments[0].Text);
			Assert.True(Assert.Single(Copy.Nodes).bIsEntry);
			// Only A is IsPublic, so the count is 1. A comes back as the inner variable and B as
			// the outer one.
			Assert.Equal(1, Copy.PublicVariableCount);
			Assert.Equal("A", Assert.Single(Copy.GetInnerVariables()).Name);
			Assert.Equal("B", Assert.Single(Copy.GetOuterVariables()).Name);
		}

		[Fact]
		public void ConnectionDefaultsAndPinKinds()
		{
			Connection Pin = new Connection(typeof(Counter), "Target");

			// DBNull.Value as the default gives a null value, 4 gives 4, and a Type pin with no
			// default keeps empty text.
			Assert.Null(new Connection(typeof(int), "A", DBNull.Value).SerialisedVar.GetObject());
			Assert.Equal(4, new Connection(typeof(int), "A", 4).SerialisedVar.GetObject());
			Assert.Equal(string.Empty, new Connection(typeof(Type), "T").SerialisedVar.ObjText);
			Assert.False(Pin.HasConnection());
			// Setting Node to 2 is enough for HasConnection to report a connection.
			Pin.Node = 2;
			Assert.True(Pin.HasConnection());
			// A class type such as Counter counts as class-or-object only, and string does not.
			Assert.True(Pin.IsClassOrObjectOnly());
			Assert.False(new Connection(typeof(string), "S").IsClassOrObjectOnly());
		}

		[Fact]
		public void GraphConnectionClassifiesAndResolvesPinTypes()
		{
			GraphConnection Cleared = new GraphConnection(1, 0);
			Cleared.Clear();
			List<Node> Nodes = new List<Node> { Node.CreateInstance(typeof(Variable).GetMethod("GetIndex")) };

			// The constructor arguments decide the kind. One index alone is an inner exec. OEIndex
			// alone is an outer exec. A second positional index is an outer var. IIndex alone is
			// an inner var. Giving both an outer and an inner index stops it being an inner var.
			Assert.True(new GraphConnection(1).IsInnerExe());
			Assert.True(new GraphConnection(1, OEIndex: 0).IsOuterExe());
			Assert.True(new GraphConnection(1, 0).IsOuterVar());
			Assert.True(new GraphConnection(1, IIndex: 0).IsInnerVar());
			Assert.False(new GraphConnection(1, 0, 0).IsInnerVar());
			Assert.False(Cleared.Exists());
			// The types come from node 0, built from Variable.GetIndex: its inner pin 0 is
			// object[] and its outer pin 0 is bool. Node index 1 is beyond the list, so the result
			// is null.
			Assert.Equal(typeof(object[]), new GraphConnection(0, IIndex: 0).GetVarType(Nodes));
			Assert.Equal(typeof(bool), new GraphConnection(0, 0).GetVarType(Nodes));
			Assert.Null(new GraphConnection(1, 0).GetVarType(Nodes));
		}
	}
}

/*
 * Holds one serializable node of a visual script graph, which does its job through reflection. Its
 * kind flags decide what it is: a method call, an event hook, a variable getter or setter, a
 * struct builder or splitter, an array builder, a switch, a loop or a nested sub-graph. The static
 * factories build a node from reflection data and store every type and member as a name string, so
 * the node can be saved. SetAllNodes must run before execution; it binds the shared node and
 * variable arrays that all connection indices and NextNodes values point into. At run time Execute
 * dispatches on the flags and pulls each input from its connected source, running struct, array
 * and non-N_Other math sources on demand. It invokes the cached MethodInfo, writes outputs to
 * OuterVars and follows NextNodes to the next node, while loops share the LastLoopNodes list so a
 * break node can flag the innermost loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Nodus {

	/// <summary>
	/// Only the public, non-NonSerialized fields describe the saved node; every NonSerialized field
	/// below is a runtime binding or cache that is rebuilt after loading.
	/// </summary>
	[System.Serializable]
	public sealed class Node {

		public string Name = "New Node";
		/// <summary>
		/// Looked up with GetMethod or GetEvent on the type named by ClassTypeName, both by Check
		/// and by the execution paths.
		/// </summary>
		public string MemberName = string.Empty;
		/// <summary>
		/// Holds an assembly-qualified name resolved with Type.GetType. For make-array nodes it
		/// names the array type, for switch nodes the switched type, and for struct nodes the
		/// struct itself.
		/// </summary>
		public string ClassTypeName = string.Empty;
		/// <summary>
		/// Holds the assembly-qualified parameter type names, so the lookup can pass them to
		/// GetMethod and pick the exact overload. When this is null or empty the method is looked
		/// up by name alone.
		/// </summary>
		public string[] MethodTypeNames;
		public string Summary = string.Empty;
		/// <summary>
		/// Lists pin names that IsPinHidden reports as hidden; null means none are hidden.
		/// </summary>
		public string[] HidePins;

		/// <summary>
		/// When set, no Target is needed and reflected calls invoke with a null instance. The
		/// struct, array, switch, sub-graph and entry factories also set it, so HasTarget and
		/// RequiresTarget skip them.
		/// </summary>
		public bool bIsStatic;
		/// <summary>
		/// A connection that supplies the instance for non-static calls and events; the factories
		/// create it only for non-static members.
		/// </summary>
		public Connection Target;
		public Graph GraphTarget;
		public string TargetType;
		/// <summary>
		/// Marks a non-void method; its return value is then stored in the last OuterVars entry.
		/// </summary>
		public bool bIsRetVal;
		public string[] ExecutePathNames = new string[0];
		/// <summary>
		/// Marks a node with several exec outputs in NextNodes. Plain calls choose a branch from an
		/// int return value, and the loop executors require exactly two outputs: the body and then
		/// completion.
		/// </summary>
		public bool HasMultiExecutes;

		public bool bIsVariable = false;
		public bool bIsSetter = false;
		/// <summary>
		/// Indexes into the AllVars array given to SetAllNodes; -1 marks a node that is not bound
		/// to a variable.
		/// </summary>
		public int VariableIndex = -1;

		public bool bIsEvent;
		public string EventName = string.Empty;
		public bool bIsGraphEvent;
		public string EventTypeName = string.Empty;

		public bool bIsStruct;
		public bool bIsStructConstructor;

		public bool bIsMakeArray;

		public bool bIsMath;
		/// <summary>
		/// N_Arithmetic is the default, and CreateInstance(MethodInfo) sets bIsMath only for the
		/// other values.
		/// </summary>
		public MathType MathType = MathType.N_Arithmetic;

		public bool IsGUI;

		public bool bIsForLoop;
		public bool bIsForEachLoop;
		public bool bIsWhileLoop;
		public bool bIsBreak;
		/// <summary>
		/// Set by Break and consumed, then cleared, by the loop executors at the top of their next
		/// pass.
		/// </summary>
		private bool bShouldBreak;

		public bool bIsSwitch;
		/// <summary>
		/// Case values for a switch node; case i runs the exec output NextNodes[i], so the two
		/// lists grow and shrink together.
		/// </summary>
		public List<Variable> SwitchVars = new List<Variable>();

		public bool bIsReceiver;

		public bool bIsSubGraph = false;
		public bool bIsEntry;
		public SubGraph subGraph;

		/// <summary>
		/// Stores the result of the last Check; Execute does nothing while it is false.
		/// </summary>
		public bool bExists = true;

		public bool bHideOptionals = false;

		/// <summary>
		/// Set from the function attribute; the value "Array" also marks the first input as an
		/// array in CreateInstance(MethodInfo).
		/// </summary>
		public string BGDisplay = string.Empty; // Anything we want to show on the node.

		/// <summary>
		/// The shared node array that every Connection.Node index and NextNodes entry points into.
		/// It is not serialized, so SetAllNodes must assign it again after loading.
		/// </summary>
		[System.NonSerialized]
		private Node[] AllNodes;
		[System.NonSerialized]
		private Variable[] AllVars;
		[System.NonSerialized]
		private Graph OwningGraph;
		[System.NonSerialized]
		private SubGraph OwningSubGraph;

		public List<Connection> InnerVars = new List<Connection>();
		public List<Variable> OuterVars = new List<Variable>();
		/// <summary>
		/// The graph variable a setter node writes to; SetAllNodes picks it from AllVars.
		/// </summary>
		private Variable OwnedVariable;

		public Rect Position = new Rect();
		/// <summary>
		/// Exec outputs stored as indices into AllNodes, where -1 means unconnected. The default
		/// length is one, a single "then" output.
		/// </summary>
		public int[] NextNodes = new int[1];

		public bool bIsGeneric = false;
		/// <summary>
		/// Holds the type argument chosen for a generic method. SwapGenericType writes it, and
		/// Execute reads it back as a System.Type.
		/// </summary>
		public Variable GenericVariable;

		#region Runtime

		/// <summary>
		/// The runtime region holds caches filled the first time they are needed and never cleared.
		/// After a type or member changes, a node keeps using the old lookups until it is rebuilt.
		/// </summary>
		[System.NonSerialized]
		private System.Type GenType;
		[System.NonSerialized]
		private System.Type Instance;
		[System.NonSerialized]
		private System.Type StructType;
		[System.NonSerialized]
		private System.Type ArrayType;
		[System.NonSerialized]
		private System.Type NormalType;
		[System.NonSerialized]
		private MethodInfo Info;
		/// <summary>
		/// Filled by Check, while Info is filled by the execution paths. Execute may replace Info
		/// with a closed generic method, but TInfo always keeps the method found by name.
		/// </summary>
		[System.NonSerialized]
		private MethodInfo TInfo;
		[System.NonSerialized]
		private MethodInfo GenInfo;
		[System.NonSerialized]
		private MethodInfo GetValueInfo;
		[System.NonSerialized]
		private NNodeDebug NND;
		[System.NonSerialized]
		private System.Type[] Params;

		#endregion

		public Node() {}

		/// <summary>
		/// Copies the serialized state. Arrays and lists are rebuilt entry by entry, and each
		/// Connection, Variable and SubGraph is deep-copied, so editing the copy leaves the source
		/// untouched. Runtime bindings and cached lookups are not copied, so the copy needs
		/// SetAllNodes before it can execute.
		/// </summary>
		public Node DeepCopy() {
			Node NewNode = new Node();
			NewNode.Name = this.Name;
			NewNode.MemberName = this.MemberName;
			NewNode.ClassTypeName = this.ClassTypeName;
			NewNode.Summary = this.Summary;

			NewNode.bIsStatic = this.bIsStatic;

			NewNode.TargetType = this.TargetType;

			NewNode.bIsRetVal = this.bIsRetVal;
			NewNode.HasMultiExecutes = this.HasMultiExecutes;

			NewNode.bIsVariable = this.bIsVariable;
			NewNode.bIsSetter = this.bIsSetter;
			NewNode.VariableIndex = this.VariableIndex;

			NewNode.bIsEvent = this.bIsEvent;
			NewNode.bIsReceiver = this.bIsReceiver;
			NewNode.bIsGraphEvent = this.bIsGraphEvent;
			NewNode.EventName = this.EventName;
			NewNode.EventTypeName = this.EventTypeName;
			
			NewNode.bIsStruct = this.bIsStruct;
			NewNode.bIsStructConstructor = this.bIsStructConstructor;

			NewNode.bIsMakeArray = this.bIsMakeArray;

			NewNode.bIsMath = this.bIsMath;
			NewNode.MathType = this.MathType;

			NewNode.BGDisplay = this.BGDisplay;
			NewNode.IsGUI = this.IsGUI;

			NewNode.bIsForLoop = this.bIsForLoop;
			NewNode.bIsForEachLoop = this.bIsForEachLoop;
			NewNode.bIsWhileLoop = this.bIsWhileLoop;
			NewNode.bIsBreak = this.bIsBreak;
			NewNode.bIsSwitch = this.bIsSwitch;

			NewNode.bIsSubGraph = this.bIsSubGraph;
			NewNode.bIsEntry = this.bIsEntry;

			// The pending-break flag is copied too, so a copy taken while a break is pending still
			// carries it.
			NewNode.bShouldBreak = this.bShouldBreak;
			NewNode.bExists = this.bExists;
			NewNode.bHideOptionals = this.bHideOptionals;

			NewNode.Position = new Rect(this.Position);

			NewNode.bIsGeneric = bIsGeneric;
			if (GenericVariable != null) {
				NewNode.GenericVariable = GenericVariable.DeepCopy();
			}

			if (this.Target != null) {
				NewNode.Target = this.Target.DeepCopy();
			}
			// GraphTarget stays a shared reference rather than a copy, because it points at the
			// owning graph.
			NewNode.GraphTarget = this.GraphTarget;

			if (subGraph != null) {
				NewNode.subGraph = subGraph.DeepCopy();
			}

			if (this.MethodTypeNames != null) {
				NewNode.MethodTypeNames = new string[this.MethodTypeNames.Length];
				for (int i=0; i<this.MethodTypeNames.Length; i++) {
					NewNode.MethodTypeNames[i] = this.MethodTypeNames[i];
				}
			}

			if (HidePins != null) {
				NewNode.HidePins = new string[HidePins.Length];
				for (int i = 0;i<HidePins.Length;i++) {
					NewNode.HidePins[i] = HidePins[i];
				}
			}

			if (ExecutePathNames != null) {
				NewNode.ExecutePathNames = new string[ExecutePathNames.Length];
				for (int i=0; i<ExecutePathNames.Length; i++) {
					NewNode.ExecutePathNames[i] = ExecutePathNames[i];
				}
			}

			foreach (Connection Var in InnerVars) {
				NewNode.InnerVars.Add(Var.DeepCopy());
			}
			foreach (Variable Var in OuterVars) {
				NewNode.OuterVars.Add(Var.DeepCopy());
			}
			foreach (Variable Var in SwitchVars) {
				NewNode.SwitchVars.Add (Var.DeepCopy());
			}

			if (NextNodes != null) {
				NewNode.NextNodes = new int[NextNodes.Length];
				for (int i=0; i<NextNodes.Length; i++) {
					NewNode.NextNodes[i] = NextNodes[i];
				}
			}

			return NewNode;
		}

		/// <summary>
		/// Binds the node to its graph at run time and must run before any execution. A getter has
		/// OuterVars[0] replaced with the live graph variable, so reading the output reads the
		/// variable itself, while a setter keeps that variable in OwnedVariable. Event nodes
		/// subscribe a new handler on every call, so call this once per event node.
		/// </summary>
		public void SetAllNodes(Graph pOwningGraph, SubGraph pOwningSubGraph, Node[] pNodes, Variable[] pVars) {
			AllNodes = pNodes;
			AllVars = pVars;

			OwningGraph = pOwningGraph;
			OwningSubGraph = pOwningSubGraph;

			if (bIsVariable) {
				if (bIsSetter) {
					OwnedVariable = pVars[VariableIndex];
				} else {
					OuterVars[0] = pVars[VariableIndex];
				}
			}

			// A sub-graph node sets up its inner nodes here, because ExecuteSubGraph runs them
			// directly.
			if (bIsSubGraph && subGraph != null) {
				subGraph.SetUpNodes();
			}

			if (bIsEvent) {
				SetUpEventDelegate();
			}
		}

		/// <summary>
		/// Branch order matters, because the flags can overlap. Math nodes use a fixed colour for
		/// N_Arithmetic and N_Other and a bool colour for N_Bool; N_Misc takes the colour of its
		/// first input type, and any other math type takes the colour of its first output type.
		/// </summary>
		public Color GetNodeColour(Variable[] Vars) {
			if (bIsSwitch) {
				return Colours.GetRelevantColour (System.Type.GetType (ClassTypeName));
			} else if (bIsMath) {
				if (MathType == MathType.N_Arithmetic || MathType == MathType.N_Other) {
					return Colours.MathColour;
				} else if (MathType == MathType.N_Bool) {
					return Colours.BoolColour;
				} else if (MathType == MathType.N_Misc) {
					return Colours.GetRelevantColour (System.Type.GetType (InnerVars [0].VarType));
				} else {
					return Colours.GetRelevantColour (System.Type.GetType (OuterVars [0].VarType));
				}
			} else if (bIsMakeArray) {
				return Colours.GetRelevantColour (System.Type.GetType (ClassTypeName).GetElementType());
			} else if (bIsEvent || bIsEntry) {
				return Colours.EventColour;
			} else if (bIsSubGraph) {
				return Colours.NodusColour;
			} else if (bIsStruct) {
				return Colours.StructColour;
			} else if (bIsVariable && VariableIndex != -1) {
				return Colours.GetRelevantColour (System.Type.GetType (Vars [VariableIndex].VarType));
			} else {
				return Colours.FunctionColour;
			}
		}

		/// <summary>
		/// Checks the node against the current assemblies and stores the answer in bExists. Kinds
		/// with no reflected member pass at once. A sub-graph passes only if every child passes,
		/// and the loop checks every child with no early exit, so each child's bExists is
		/// refreshed.
		/// </summary>
		public bool Check() {
			if (bIsVariable || bIsStruct || bIsMakeArray || bIsEntry || bIsSwitch) {
				bExists = true;
				return true;
			}

			if (bIsSubGraph) {
				bExists = true;
				bool HasErrorNodes = false;
				for (int i=0; i<subGraph.Nodes.Count; i++) {
					if (!subGraph.Nodes[i].Check()) {
						HasErrorNodes = true;
					}
				}
				return !HasErrorNodes;
			}

			// An event passes only if its type and event still resolve and it carries an NEVENT
			// attribute with Hidden false.
			if (bIsEvent) {
				System.Type t = System.Type.GetType(ClassTypeName);
				if (t != null) {
					EventInfo Info = t.GetEvent(EventName);
					if (Info != null) {
						bool CheckEvent = false;
						foreach (var e in Info.GetCustomAttributes(true)) {
							if (e is NEVENT) {
								if (((NEVENT)e).Hidden == false) {
									CheckEvent = true;
								}
							}
						}
						bool CheckReceiver = false;

						if (CheckEvent || CheckReceiver) {
							bExists = true;
							return true;
						}
					}
				}
			} else {
				System.Type t = System.Type.GetType(ClassTypeName);
				if (t != null) {
					if (MethodTypeNames != null && MethodTypeNames.Length > 0) {
						// Params is the same cache used by the execution paths, so it is resolved
						// once for the whole node.
						if (Params == null) {
							Params = new Type[MethodTypeNames.Length];
							for (int i=0; i<Params.Length; i++) {
								Params[i] = System.Type.GetType(MethodTypeNames[i]);
							}
						}
						if (TInfo == null) {
							TInfo = t.GetMethod(MemberName, Params);
						}
					} else {
						if (TInfo == null) {
							TInfo = t.GetMethod(MemberName);
						}
					}

					if (TInfo != null) {
						bool CheckFunction = false;
						foreach (var t1 in TInfo.GetCustomAttributes(true)) {
							if (t1 is NFUNCTION) {
								if (((NFUNCTION)t1).Hidden == false) {
									CheckFunction = true;
								}
							}
						}
						// A method declared in a namespace whose lowercase name contains "unity"
						// passes without an NFUNCTION attribute. For example, a method on a
						// UnityEngine type passes because "unityengine" contains "unity".
						if (TInfo.DeclaringType.Namespace != null && TInfo.DeclaringType.Namespace.ToLower().Contains("unity")) {
							CheckFunction = true;
						}
						if (CheckFunction) {
							bExists = true;
							return true;
						}
					}
				}
			}
			bExists = false;
			return false;
		}

		/// <summary>
		/// Only kinds that need an instance are tested. They pass when Target holds a serialized
		/// object or has an incoming connection, and every other kind returns true, so Target is
		/// never read when it was not created.
		/// </summary>
		public bool HasTarget() {
			if (!bIsStatic && !bIsVariable && !bIsStruct && !bIsMakeArray && !bIsGraphEvent && !bIsSwitch) {
				if (Target.SerialisedVar.GetObject(false) != null || Target.HasConnection()) {
					return true;
				} else {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Uses the same exclusion list as HasTarget, so the two agree on which nodes take a Target
		/// pin.
		/// </summary>
		public bool RequiresTarget() {
			if (!bIsGraphEvent && !bIsVariable && !bIsStruct && !bIsMakeArray && !bIsStatic && !bIsSwitch) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares each name exactly and case-sensitively, one by one.
		/// </summary>
		public bool IsPinHidden(string PinName) {
			if (HidePins == null) {
				return false;
			}
			foreach (string t in HidePins) {
				if (t == PinName) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds a variable node. A setter gets one input typed like the variable and keeps the
		/// single default exec output. A getter exposes the variable as its only output and has no
		/// exec outputs, so it only supplies data.
		/// </summary>
		public static Node CreateInstance(Variable Var, int VIndex, bool Setter, Graph Graph) {
			Node NewNode = new Node();

			NewNode.bIsVariable = true;
			NewNode.Name = Var.Name + " (" + Var.VarTypeDisplayName + ")";

			NewNode.VariableIndex = VIndex;
			NewNode.bIsSetter = Setter;
			if (Setter) {
				NewNode.InnerVars.Add(new Connection(System.Type.GetType (Var.VarType), Var.Name));
			} else {
				NewNode.OuterVars.Add(Var);
				{
					NewNode.NextNodes = new int[0];
				}
			}
			
			// For a setter this marks its one exec output as unconnected; for a getter the array
			// is empty and the loop does nothing.
			for (int i=0; i<NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}

			return NewNode;
		}

		/// <summary>
		/// Builds an event node. The NEVENT attribute supplies the display name, summary, hidden
		/// pins and flags, and graph events take the graph itself as their target. Each delegate
		/// parameter becomes an output in order, which ExecuteEvent relies on when it writes
		/// Args[i] into OuterVars[i].
		/// </summary>
		public static Node CreateInstance(EventInfo EInfo, Graph Graph) {
			Node NewNode = new Node();

			NewNode.bIsEvent = true;
			NewNode.EventName = EInfo.Name;

			object[] EventAttributes = EInfo.GetCustomAttributes(true);

			NewNode.MemberName = EInfo.Name;
			NewNode.ClassTypeName = EInfo.DeclaringType.AssemblyQualifiedName;
			NewNode.EventTypeName = EInfo.EventHandlerType.AssemblyQualifiedName;

			for (int i = 0; i < EventAttributes.Length; i++) {
				if (EventAttributes [i] is NEVENT) {
					NEVENT NEvent = EventAttributes [i] as NEVENT;
					// An empty DisplayName falls back to the event name; if several NEVENT
					// attributes are present, the last one wins.
					NewNode.Name = NEvent.DisplayName != string.Empty ? NEvent.DisplayName : EInfo.Name;
					NewNode.Summary = NEvent.Summary;
					NewNode.HidePins = NEvent.HidePins;
					NewNode.bIsGraphEvent = NEvent.IsGraphEvent;
					NewNode.IsGUI = NEvent.IsGUI;
					NewNode.bIsReceiver = NEvent.IsReceiver;
					if (NEvent.IsGraphEvent) {
						NewNode.GraphTarget = Graph;
					}
				}
			}

			for (int i=0; i<NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}

			// EventInfo has no IsStatic, so this reads it from the add accessor.
			NewNode.bIsStatic = EInfo.GetAddMethod().IsStatic;
			if (!NewNode.bIsStatic) {
				NewNode.TargetType = EInfo.DeclaringType.AssemblyQualifiedName;
				NewNode.Target = new Connection(EInfo.DeclaringType, "Target");
			}

			MethodInfo DelegateInfo = EInfo.EventHandlerType.GetMethod("Invoke");
			// A receiver adds the "Listener Name" input first, so it sits at InnerVars[0], where
			// ExecuteEvent reads it.
			if (NewNode.bIsReceiver) {
				NewNode.HidePins = new string[]{"Name"};
				NewNode.InnerVars.Add(new Connection(typeof(string), "Listener Name", string.Empty));
			}
			for (int i = 0; i < DelegateInfo.GetParameters().Length; i++) {
				Variable NewVar = new Variable(DelegateInfo.GetParameters()[i].ParameterType, DelegateInfo.GetParameters()[i].Name, DelegateInfo.GetParameters()[i].ParameterType.IsArray);
				NewNode.OuterVars.Add(NewVar);
			}

			return NewNode;
		} 

		/// <summary>
		/// Compiles an expression tree into a delegate of exactly delegateType that boxes each
		/// argument into an object[] and passes it to func. For a handler (object sender, EventArgs
		/// e) this builds (sender, e) =&gt; func(new object[]{ (object)sender, (object)e }). A
		/// non-void delegate returns default(ReturnType) after the call.
		/// </summary>
		private static Delegate BuildDynamicHandle(System.Type delegateType, Action<object[]> func) {
			MethodInfo method = delegateType.GetMethod("Invoke");
			
			var parameters = method.GetParameters().Select(parm => Expression.Parameter(parm.ParameterType, parm.Name)).ToArray();
			
			// A null Target means func wraps a static method, and Expression.Call with a null
			// instance then makes a static call.
			var instance = func.Target == null ? null : Expression.Constant(func.Target);
			var convertedArgs = parameters.Select(parm => Expression.Convert(parm, typeof(object)));
			var arrayInit = Expression.NewArrayInit(typeof(object), convertedArgs.Cast<Expression>());
			var call = Expression.Call(instance, func.Method, arrayInit);

			Expression retValue;
			if (method.ReturnType == typeof(void))
				retValue = call;
			else
				retValue = Expression.Block(call, Expression.Default(method.ReturnType));

			var lexpr = Expression.Lambda(delegateType, retValue, parameters);
			return lexpr.Compile();
		}

		/// <summary>
		/// Finds the object to subscribe on, and returns null for static events. A graph event uses
		/// GraphTarget. Otherwise the serialized Target value is the fallback, and a connection
		/// overrides it with the source's output when that output is non-null. Struct, array and
		/// non-N_Other math sources are first run on demand so that their output is current.
		/// </summary>
		private object GetEventTarget() {
			if (bIsStatic) { return null;}

			if (bIsGraphEvent) {
				if (GraphTarget != null) {
					return GraphTarget;
				}
			} else {
				if (Target != null) {
					object EventTarget = Target.SerialisedVar.GetObject(false);
					if (Target.HasConnection()) {
						if (Target.Node >= 0 && Target.Node < AllNodes.Length) {
							if (AllNodes[Target.Node] != null){

								Node SourceNode = AllNodes[Target.Node];

								if (SourceNode.bIsStruct) {
									SourceNode.ExecuteStruct();
								}
								if (SourceNode.bIsMakeArray) {
									SourceNode.ExecuteMakeArray();
								}
								if (SourceNode.bIsMath) {
									if (SourceNode.MathType != MathType.N_Other) {
										SourceNode.ExecuteMath();
									}
								}

								// The same resolution appears throughout this file. If OuterIndex
								// is within the source's outputs, that output is used. If it is
								// past them, the value comes from the graph variable the source
								// node refers to through VariableIndex.
								int Index = Target.OuterIndex;
								if (Index < SourceNode.OuterVars.Count) {
									if (SourceNode.OuterVars[Index].GetObject(false) != null) {
										EventTarget = AllNodes[Target.Node].OuterVars[Target.OuterIndex].GetObject(false);
									}
								} else {
									if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
										EventTarget = AllVars[SourceNode.VariableIndex].GetObject(false);
									}
								}
							}
						}
					}
					return EventTarget;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Builds a handler matching the event's exact delegate type that forwards to ExecuteEvent,
		/// then attaches it to the resolved target. Without a target, the failure is logged and the
		/// node never fires.
		/// </summary>
		private void SetUpEventDelegate() {
			if (GetEventTarget() != null) {
				System.Type ClassType = System.Type.GetType(ClassTypeName);
				EventInfo Info = ClassType.GetEvent(EventName);
				System.Type DelegateType = Info.EventHandlerType;
				Delegate d = Node.BuildDynamicHandle(DelegateType, ExecuteEvent);
				Info.AddEventHandler(GetEventTarget(), d);
			} else {
				NDebug.Log("No Event Target");
			}
		}

		/// <summary>
		/// Builds a function node from a method. Names are first made readable. For example,
		/// "get_position" becomes "Get position" and then "Get Position" once index 4 is
		/// uppercased, while op_Addition on Vector3 becomes "Vector3 Addition". An NFUNCTION
		/// attribute then overrides the name entirely.
		/// </summary>
		public static Node CreateInstance(MethodInfo MInfo) {
			Node NewNode = new Node();

			object[] MethodAttributes = MInfo.GetCustomAttributes(true);
			
			NewNode.MemberName = MInfo.Name;
			NewNode.Name = MInfo.Name;

			// These tests use Contains, not StartsWith, so the prefix is matched anywhere in the
			// name.
			bool IsGet = MInfo.Name.Contains("get_");
			bool IsSet = MInfo.Name.Contains("set_");
			bool IsOp = MInfo.Name.Contains("op_");
			
			if (IsGet || IsSet || IsOp) {
				if (IsGet) {
					string Modified = MInfo.Name.Replace("get_", "Get ");
					StringBuilder SB = new StringBuilder(Modified);
					SB[4] = Modified.ToUpper()[4];
					NewNode.Name = SB.ToString();
				} else if (IsSet) {
					string Modified = MInfo.Name.Replace("set_", "Set ");
					StringBuilder SB = new StringBuilder(Modified);
					SB[4] = Modified.ToUpper()[4];
					NewNode.Name = SB.ToString();
				} else if (IsOp) {
					string Modified = MInfo.Name.Replace("op_", MInfo.DeclaringType.Name + " ");
					StringBuilder SB = new StringBuilder(Modified);
					SB[0] = Modified.ToUpper()[0];
					NewNode.Name = SB.ToString();
				}
			}

			// Records the exact parameter types so that Check and Execute resolve this same
			// overload later.
			NewNode.MethodTypeNames = new string[MInfo.GetParameters().Length];
			for (int i=0; i<NewNode.MethodTypeNames.Length; i++) {
				NewNode.MethodTypeNames[i] = MInfo.GetParameters()[i].ParameterType.AssemblyQualifiedName;
			}

			NewNode.ClassTypeName = MInfo.DeclaringType.AssemblyQualifiedName;

			for (int i = 0; i < MethodAttributes.Length; i++) {
				if (MethodAttributes [i] is NFUNCTION) {
					NFUNCTION NFunction = MethodAttributes [i] as NFUNCTION;
					NewNode.Name = NFunction.DisplayName != string.Empty ? NFunction.DisplayName : 
						MInfo.Name;
					NewNode.Summary = NFunction.Summary;
					NewNode.HidePins = NFunction.HidePins;
					NewNode.HasMultiExecutes = NFunction.HasMultiExecutes;
					NewNode.ExecutePathNames = NFunction.ExecutePathNames;
					NewNode.IsGUI = NFunction.IsGUI;
					// Only MathType values other than N_Arithmetic mark the node as math, so
					// N_Arithmetic functions run as ordinary call nodes.
					if (NFunction.MathType != MathType.N_Arithmetic) {
						NewNode.bIsMath = true;
						NewNode.MathType = NFunction.MathType;
					}
					// NumExecutes sizes the exec outputs, and the loop below marks them all as
					// unconnected.
					if (NewNode.HasMultiExecutes) {
						NewNode.NextNodes = new int[NFunction.NumExecutes];
					}
					NewNode.bIsForLoop = NFunction.IsForLoop;
					NewNode.bIsForEachLoop = NFunction.IsForEachLoop;
					NewNode.bIsWhileLoop = NFunction.IsWhileLoop;
					NewNode.bIsSwitch = NFunction.IsSwitch;
					NewNode.bIsBreak = NFunction.IsBreak;
					NewNode.BGDisplay = NFunction.BGDisplay;
				}
			}

			for (int i=0; i<NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}

			NewNode.bIsStatic = MInfo.IsStatic;
			if (!NewNode.bIsStatic) {
				NewNode.TargetType = MInfo.DeclaringType.AssemblyQualifiedName;
				NewNode.Target = new Connection(MInfo.DeclaringType, "Target");
			}

			// Every parameter becomes an input; an out or ref parameter's type is T&, so
			// GetElementType gives the plain T for the pin. Out and ref parameters also get an
			// output, in parameter order, and Execute writes them back by counting in that same
			// order. These outputs come before Return, so the return value is always the last
			// output.
			for (int i = 0; i < MInfo.GetParameters().Length; i++) {
				bool IsRef = MInfo.GetParameters()[i].ParameterType.IsByRef;
				bool IsOut = MInfo.GetParameters()[i].IsOut || IsRef;

				if (IsOut) {
					NewNode.OuterVars.Add(new Variable(MInfo.GetParameters()[i].ParameterType.GetElementType(), MInfo.GetParameters()[i].Name, MInfo.GetParameters()[i].ParameterType.IsArray));
				}
				NewNode.InnerVars.Add(new Connection(IsRef ? 
				                                     MInfo.GetParameters()[i].ParameterType.GetElementType() : 
				                                     MInfo.GetParameters()[i].ParameterType, 
				                                     MInfo.GetParameters()[i].Name, 
				                                     MInfo.GetParameters()[i].DefaultValue, 
				                                     MInfo.GetParameters()[i].IsOut, 
				                                     MInfo.GetParameters()[i].IsOptional));
				// One optional parameter is enough to turn on hiding of optional pins.
				if (MInfo.GetParameters()[i].IsOptional) {
					NewNode.bHideOptionals = true;
				}
			}

			// This uses the non-short-circuit |, so both sides are evaluated. The node needs at
			// least one parameter, because it marks InnerVars[0].
			if (NewNode.bIsForEachLoop | NewNode.BGDisplay == "Array") {
				NewNode.InnerVars[0].SerialisedVar.IsArray = true;
			}

			// A generic method starts with an object-typed return output, and SwapGenericType
			// later retypes it to the chosen type.
			if (MInfo.IsGenericMethod) {
				NewNode.bIsGeneric = true;
				NewNode.GenericVariable = new Variable(typeof(System.Type), "Generic", false);
			}

			if (MInfo.ReturnType != null) {
			
				if (MInfo.ReturnType.Name.ToLower() != "void") {
					NewNode.bIsRetVal = true;
					if (NewNode.bIsGeneric) {
						NewNode.OuterVars.Add (new Variable (typeof(object), "Return", MInfo.ReturnType.IsArray));
					} else {
						NewNode.OuterVars.Add (new Variable (MInfo.ReturnType, "Return", MInfo.ReturnType.IsArray));
					}
				}

			}

			return NewNode;
		}

		/// <summary>
		/// Builds a struct constructor, or with Expand a deconstructor. The constructor has one
		/// input per instance field, public or not, and outputs the struct; the deconstructor
		/// reverses this. ExecuteStruct needs the field count from the same GetFields call to match
		/// the pins, or it does nothing.
		/// </summary>
		public static Node CreateInstance(System.Type StructType, bool Expand = false) {
			Node NewNode = new Node();
			
			NewNode.Name = StructType.Name;
			NewNode.ClassTypeName = StructType.AssemblyQualifiedName;

			if (Expand) {
				NewNode.Name += " Deconstructor";
			} else {
				NewNode.Name += " Constructor";
			}
			
			NewNode.bIsStatic = true;

			for (int i=0; i<NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}
			
			NewNode.bIsStruct = true;
			NewNode.bIsStructConstructor = !Expand;

			FieldInfo[] Fields = StructType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			for (int i=0; i<Fields.Length; i++) {
				if (!Expand) {
					object defaultVal = null;
					// Activator gives value types their zero value. Types without a parameterless
					// constructor, such as string, throw here, and the exception is swallowed,
					// leaving the default null.
					try {
						object val = Activator.CreateInstance(Fields[i].FieldType);
						if (val != null) {
							defaultVal = val;
						}
					} catch {
					}
					NewNode.InnerVars.Add(new Connection(Fields[i].FieldType, Fields[i].Name, defaultVal));
				} else {
					NewNode.OuterVars.Add(new Variable(Fields[i].FieldType, Fields[i].Name, Fields[i].FieldType.IsArray));
				}
			}

			if (!Expand) {
				NewNode.OuterVars.Add(new Variable(StructType, StructType.Name, StructType.IsArray));
			} else {
				object defaultVal = null;
				try {
					object val = Activator.CreateInstance(StructType);
					if (val != null) {
						defaultVal = val;
					}
				} catch {
				}
				NewNode.InnerVars.Add(new Connection(StructType, StructType.Name, defaultVal));
			}

			return NewNode;
		}

		/// <summary>
		/// Starts with two element inputs named "[0]" and "[1]", each defaulted where the element
		/// type can be created. There is one output of the array type, although ExecuteMakeArray
		/// stores an object[] in it.
		/// </summary>
		public static Node CreateArrayInstance(System.Type ArrayType) {
			System.Type ElementType = ArrayType.GetElementType();

			Node NewNode = new Node();

			NewNode.Name = "Make Array";
			NewNode.ClassTypeName = ArrayType.AssemblyQualifiedName;

			NewNode.bIsStatic = true;
			
			for (int i=0; i<NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}
			
			NewNode.bIsMakeArray = true;
			
			for (int i = 0; i < 2; i++) {
				object defaultVal = null;
				try {
					object val = Activator.CreateInstance(ElementType);
					if (val != null) {
						defaultVal = val;
					}
				} catch {
				}
				NewNode.InnerVars.Add(new Connection(ElementType, "[" + i.ToString() +"]", defaultVal));
			}

			NewNode.OuterVars.Add(new Variable(ArrayType, string.Empty, ArrayType.IsArray));

			return NewNode;
		}

		/// <summary>
		/// A switch starts with no cases and no exec outputs; AddSwitchCase adds both together. Its
		/// single input is the value being compared.
		/// </summary>
		public static Node CreateSwitchInstance(System.Type SwitchType) {
			Node NewNode = new Node();
			
			NewNode.Name = "Switch";
			NewNode.Summary = "Switch Node for: " + SwitchType.Name;
			NewNode.ClassTypeName = SwitchType.AssemblyQualifiedName;
			NewNode.bIsStatic = true;
			
			NewNode.NextNodes = new int[0];
			
			NewNode.bIsSwitch = true;
			NewNode.HasMultiExecutes = true;

			object defaultVal = null;
			try {
				object val = Activator.CreateInstance(SwitchType);
				if (val != null) {
					defaultVal = val;
				}
			} catch {
			}

			NewNode.InnerVars.Add(new Connection(SwitchType, "Value", defaultVal));

			return NewNode;
		}

		/// <summary>
		/// Creates a sub-graph holding one entry node at the origin and owned by the given graph;
		/// ExecuteSubGraph starts from its entry nodes.
		/// </summary>
		public static Node CreateSubGraphInstance(Graph Owner) {
			Node NewNode = new Node();

			NewNode.Name = "New Sub Graph";
			NewNode.bIsStatic = true;
			NewNode.bIsSubGraph = true;

			SubGraph NewGraph = new SubGraph();
			NewGraph.Name = "New Sub Graph";

			Node NewEntryNode = Node.CreateEntryInstance();
			NewEntryNode.Position.position = Vector2.zero;

			NewGraph.Nodes.Add(NewEntryNode);

			NewGraph.Owner = Owner;

			NewNode.subGraph = NewGraph;

			for (int i = 0; i < NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}

			return NewNode;
		}

		public static Node CreateEntryInstance() {
			Node NewNode = new Node();
			
			NewNode.Name = "Entry";
			NewNode.bIsStatic = true;
			NewNode.bIsEntry = true;
			for (int i = 0; i < NewNode.NextNodes.Length; i++) {
				NewNode.NextNodes[i] = -1;
			}
			
			return NewNode;
		}

		/// <summary>
		/// The new pin is named after the current count, so pin names stay "[0]" to "[n-1]" as long
		/// as pins are only added or removed at the end.
		/// </summary>
		public void AddPin() {
			if (bIsMakeArray) {
				System.Type ElementType = System.Type.GetType(ClassTypeName).GetElementType();
				
				object defaultVal = null;
				try {
					object val = Activator.CreateInstance(ElementType);
					if (val != null) {
						defaultVal = val;
					}
				} catch {
				}
				InnerVars.Add(new Connection(ElementType, "[" + InnerVars.Count.ToString() +"]", defaultVal));
			}
		}

		/// <summary>
		/// Removes only the last element pin, which keeps the remaining names in sequence.
		/// </summary>
		public void RemovePin() {
			if (bIsMakeArray) {
				if (InnerVars.Count > 0) {
					InnerVars.RemoveAt(InnerVars.Count-1);
				}
			}
		}

		/// <summary>
		/// Adds a case value and a matching exec output, keeping the existing links and leaving the
		/// new output at -1. For example, {5, -1} becomes {5, -1, -1}. ExecutePathNames is rebuilt
		/// with empty strings, so any earlier labels are dropped.
		/// </summary>
		public void AddSwitchCase() {
			if (bIsSwitch) {
				System.Type Type = System.Type.GetType(ClassTypeName);
				SwitchVars.Add(new Variable(Type, "[" + SwitchVars.Count.ToString() + "]"));
				int[] NewNextNodes = new int[NextNodes.Length+1];
				for (int i=0; i<NextNodes.Length; i++) {
					NewNextNodes[i] = NextNodes[i];
				}
				NewNextNodes[NewNextNodes.Length-1] = -1;
				NextNodes = NewNextNodes;

				ExecutePathNames = new string[NextNodes.Length];
				for (int i=0; i<ExecutePathNames.Length; i++) {
					ExecutePathNames[i] = string.Empty;
				}
			}
		}
		/// <summary>
		/// Drops the last case value and the last exec output; for example, {5, 7, -1} becomes {5,
		/// 7}, keeping the earlier links.
		/// </summary>
		public void RemoveSwitchCase() {
			if (bIsSwitch) {
				if (SwitchVars.Count > 0) {
					SwitchVars.RemoveAt(SwitchVars.Count-1);
				}
				// The exec outputs shrink by one on each call, down to none, independent of
				// whether a case value was removed.
				int[] NewNextNodes = new int[Math.Max(NextNodes.Length-1, 0)];
				for (int i=0; i<NewNextNodes.Length; i++) {
					NewNextNodes[i] = NextNodes[i];
				}
				NextNodes = NewNextNodes;

				ExecutePathNames = new string[NextNodes.Length];
				for (int i=0; i<ExecutePathNames.Length; i++) {
					ExecutePathNames[i] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Stores the chosen type's name and retypes the Return output, which is last. Execute
		/// caches GenType and GenInfo on its first run, so later swaps do not change a node that
		/// has already executed.
		/// </summary>
		public void SwapGenericType(System.Type NewType) {
			if (NewType != null) {
				if (bIsGeneric) {
					GenericVariable.SetObject(NewType.AssemblyQualifiedName, false);
					if (bIsRetVal) {
						OuterVars[OuterVars.Count-1] = new Variable(NewType, "Return", NewType.IsArray);
					}
				}
			}
		}

		/// <summary>
		/// ClassTypeName must change before the pins are rebuilt, because AddPin reads the element
		/// type from it. The same number of pins is recreated with the new element defaults, and
		/// any values set on the old pins are lost.
		/// </summary>
		public void SwapType(System.Type NewType) {
			if (bIsMakeArray) {
				System.Type newArray = NewType.MakeArrayType();

				ClassTypeName = newArray.AssemblyQualifiedName;

				int Index = InnerVars.Count;
				InnerVars.Clear();
				for (int i=0; i<Index; i++){
					AddPin();
				}

				OuterVars[0] = new Variable(newArray, string.Empty, newArray.IsArray);
			}
		}

		/// <summary>
		/// Searches AllNodes by reference and returns -1 when the node is unbound or absent. The
		/// result is passed on as FromIndex and used in the debug record.
		/// </summary>
		private int GetNodeIndex() {
			if (AllNodes != null) {
				if (AllNodes.Length > 0) {
					for (int i=0; i<AllNodes.Length; i++) {
						if (AllNodes[i] == this) {
							return i;
						}
					}
				}
			}
			return -1;
		}
		
		/// <summary>
		/// The handler that BuildDynamicHandle wires to the event. A receiver continues only when
		/// the first argument is a string equal to the resolved listener name, and any other first
		/// argument returns at once. It then records a debug entry, copies the arguments into the
		/// outputs in order and starts the exec chain at NextNodes[0].
		/// </summary>
		public void ExecuteEvent(object[] Args) {
			if (bIsReceiver) {
				bool Passed = false;

				if (Args[0] is string) {
					object Listener = InnerVars[0].SerialisedVar.GetObject(false);
					if (InnerVars[0].HasConnection()) {
						if (InnerVars[0].Node >= 0 && InnerVars[0].Node < AllNodes.Length) {
							if (AllNodes[InnerVars[0].Node] != null){
								
								Node SourceNode = AllNodes[InnerVars[0].Node];
								
								if (SourceNode.bIsStruct) {
									SourceNode.ExecuteStruct();
								}
								if (SourceNode.bIsMakeArray) {
									SourceNode.ExecuteMakeArray();
								}
								if (SourceNode.bIsMath) {
									if (SourceNode.MathType != MathType.N_Other) {
										SourceNode.ExecuteMath();
									}
								}
								
								int Index = InnerVars[0].OuterIndex;
								if (Index < SourceNode.OuterVars.Count) {
									if (SourceNode.OuterVars[Index].GetObject(false) != null) {
										Listener = AllNodes[InnerVars[0].Node].OuterVars[InnerVars[0].OuterIndex].GetObject(false);
									}
								} else {
									if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
										Listener = AllVars[SourceNode.VariableIndex].GetObject(false);
									}
								}
							}
						}
					}
					// Equals is called on the incoming string, so a null listener never matches.
					if (Args[0].Equals(Listener)) {
						Passed = true;
					}
				}

				if (!Passed) {
					return;
				}
			}
			// This reads the GUIDs of both owners, so SetAllNodes must have supplied a non-null
			// graph and sub-graph.
			NND = NDebug.Add(new NNodeDebug(OwningGraph.GUID, OwningSubGraph.GUID, GetNodeIndex(), Name, -1, 0), NND);
			for (int i=0; i<Args.Length; i++) {
				OuterVars[i].SetObject(Args[i], false);
			}
			if (NextNodes.Length > 0) {
				if (NextNodes[0] != -1 && NextNodes[0] < AllNodes.Length) {
					// Each firing starts a fresh loop list, so break nodes in this chain reach
					// only loops started by this firing.
					List<Node> t = new List<Node> ();
					AllNodes [NextNodes [0]].Execute (GetNodeIndex(), 0, ref t);
				}
			}
		}
		
		/// <summary>
		/// Dispatch order matters, because the flags can overlap. Loops, break, sub-graph, entry
		/// and switch come first, then reflected calls, then struct, array, math and setter. A
		/// getter reaches no branch and does nothing when executed, because its value is read
		/// through OuterVars by the nodes that consume it.
		/// </summary>
		public void Execute(int FromIndex, int FromExeIndex, ref List<Node> LastLoopNodes) {
			if (bExists) {
				// Math nodes other than N_Other are pure, and their consumers run them on demand.
				// N_Other math instead goes through the call path below, exec flow included.
				bool bDoRunTimeCheck = (!bIsVariable && !bIsStruct && !bIsMakeArray);
				if (bIsMath) {
					if (MathType != MathType.N_Other) {
						bDoRunTimeCheck = false;
					}
				}

				if (bIsForLoop) {
					ExecuteForLoop(FromIndex, FromExeIndex, LastLoopNodes);
				} else if (bIsForEachLoop) {
					ExecuteForEachLoop(FromIndex, FromExeIndex, LastLoopNodes);
				} else if (bIsWhileLoop) {
					ExecuteWhileLoop(FromIndex, FromExeIndex, LastLoopNodes);
				} else if (bIsBreak) {
					// Flags only the innermost loop, the last one pushed. The break node follows
					// no NextNodes, so this chain stops here, and the loop ends at its next check.
					if (LastLoopNodes != null) {
						if (LastLoopNodes.Count > 0) {
							if (LastLoopNodes[LastLoopNodes.Count-1] != null) {
								LastLoopNodes[LastLoopNodes.Count-1].Break();
							}
						}
					}
				} else if (bIsSubGraph) {
					ExecuteSubGraph(ref LastLoopNodes);
				} else if (bIsEntry) {
					if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
						if (AllNodes[NextNodes[0]] != null) {
							AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);
						}
					}
				} else if (bIsSwitch) {
					ExecuteSwitch(ref LastLoopNodes);
				} else if (bDoRunTimeCheck) {
					bool ErrorOccurred = false;
					if (Instance == null) {
						Instance = System.Type.GetType(ClassTypeName);
					}

					// Params and Info are resolved once and cached, each while it is still null.
					if (MethodTypeNames != null && MethodTypeNames.Length > 0) {
						if (Params == null) {
							Params = new Type[MethodTypeNames.Length];
							for (int i=0; i<Params.Length; i++) {
								Params[i] = System.Type.GetType(MethodTypeNames[i]);
							}
						}
						if (Info == null) {
							Info = Instance.GetMethod(MemberName, Params);
						}
					} else if (Info == null) {
						Info = Instance.GetMethod(MemberName);
					}

					// The generic type is read once, and Info is replaced by the closed method.
					// Every later run uses that cached method, even if GenericVariable changes.
					if (bIsGeneric) {
						if (GenType == null) {
							GenType = (System.Type)GenericVariable.GetObject(false);
						}
						if (GenType != null) {
							if (GenInfo == null) {
								GenInfo = Info.MakeGenericMethod (GenType);
							}
							if (GenInfo != null) {
								Info = GenInfo;
							}
						}
					}
					
					// Each argument starts as its pin's serialized value and is replaced by the
					// connected source's output when that output is non-null. InnerParams always
					// equals i, and InnerVars is expected to line up one to one with the method's
					// parameters.
					List<object> ParamList = new List<object> ();
					
					for (int i=0; i<InnerVars.Count; i++) {
						ParamList.Add(InnerVars[i].SerialisedVar.GetObject(false));
					}
					
					object[] Parameters = ParamList.ToArray();
					int InnerParams = 0;

					for (int i=0; i<Parameters.Length; i++) {
						if (InnerVars[InnerParams].Node >= 0 && InnerVars[InnerParams].Node < AllNodes.Length) {
							if (AllNodes[InnerVars[InnerParams].Node] != null){

								Node SourceNode = AllNodes[InnerVars[InnerParams].Node];
								
								if (SourceNode.bIsStruct) {
									SourceNode.ExecuteStruct();
								}
								if (SourceNode.bIsMakeArray) {
									SourceNode.ExecuteMakeArray();
								}
								if (SourceNode.bIsMath) {
									if (SourceNode.MathType != MathType.N_Other) {
										SourceNode.ExecuteMath();
									}
								}

								int Index = InnerVars[InnerParams].OuterIndex;
								if (Index < SourceNode.OuterVars.Count) {
									if (SourceNode.OuterVars[Index].GetObject(false) != null) {
										Parameters[i] = AllNodes[InnerVars[InnerParams].Node].OuterVars[InnerVars[InnerParams].OuterIndex].GetObject(false);
									}
								} else {
									if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
										Parameters[i] = AllVars[SourceNode.VariableIndex].GetObject(false);
									}
								}
							}
						}
						InnerParams++;
					}
					
					// Reflection wraps exceptions thrown inside the invoked method in
					// TargetInvocationException. The NullReferenceException exemption therefore
					// covers only one raised by this call itself, such as a null Info. Any other
					// exception stops the exec flow below.
					if (bIsStatic) {
						try {
							object val = Info.Invoke(null, Parameters);
							if (bIsRetVal) {
								OuterVars[OuterVars.Count-1].SetObject(val, false);
							}
						} catch (Exception e) { 
							if ((e is NullReferenceException) == false) {
								ErrorOccurred = true;
							}
						}
					} else {
						// The instance is resolved in the same way as the inputs. With no instance
						// the call is skipped but the flow below still continues, because
						// ErrorOccurred stays false.
						object EventTarget = Target.SerialisedVar.GetObject(false);
						if (Target.HasConnection()) {
							if (Target.Node >= 0 && Target.Node < AllNodes.Length) {
								if (AllNodes[Target.Node] != null){
									
									Node SourceNode = AllNodes[Target.Node];
									
									if (SourceNode.bIsStruct) {
										SourceNode.ExecuteStruct();
									}
									if (SourceNode.bIsMakeArray) {
										SourceNode.ExecuteMakeArray();
									}
									if (SourceNode.bIsMath) {
										if (SourceNode.MathType != MathType.N_Other) {
											SourceNode.ExecuteMath();
										}
									}
									
									int Index = Target.OuterIndex;
									if (Index < SourceNode.OuterVars.Count) {
										if (SourceNode.OuterVars[Index].GetObject(false) != null) {
											EventTarget = AllNodes[Target.Node].OuterVars[Target.OuterIndex].GetObject(false);
										}
									} else {
										if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
											EventTarget = AllVars[SourceNode.VariableIndex].GetObject(false);
										}
									}
								}
							}
						}
						if (EventTarget != null) {
							try {
								object val = Info.Invoke(EventTarget, Parameters);
								if (bIsRetVal) {
									OuterVars[OuterVars.Count-1].SetObject(val, false);
								}
							} catch { 
								ErrorOccurred = true;
							}
						}
					}

					// Invoke writes out and ref results back into Parameters, and they are copied
					// to the outputs in order from index 0. For example, with (int a, out float b,
					// ref int c) returning bool, the outputs are [b, c, Return], so OuterVars[0]
					// gets Parameters[1] and OuterVars[1] gets Parameters[2]. This also runs after
					// a failed call.
					int OuterIndex = 0;

					for (int i=0; i<Parameters.Length; i++) {
						if (Info.GetParameters()[i].IsOut || Info.GetParameters()[i].ParameterType.IsByRef) {
							OuterVars[OuterIndex].SetObject(Parameters[i], false);
							OuterIndex++;
						}
					}
					
					// A single-output node continues at NextNodes[0]. A multi-output node reads
					// its last output, and only an int within range selects a branch. For example,
					// a return of 2 with three outputs runs NextNodes[2] with FromExeIndex 2,
					// while anything else stops the chain.
					if (!ErrorOccurred) {
						if (!HasMultiExecutes) {
							if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
								if (AllNodes[NextNodes[0]] != null) {
									AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);
								}
							}
						} else {
							if (OuterVars.Count > 0) {
								if (OuterVars[OuterVars.Count-1] != null) {
									if (OuterVars[OuterVars.Count-1].GetObject(false) != null) {
										if (OuterVars[OuterVars.Count-1].GetObject(false) is int) {
											int ToExec = (int)OuterVars[OuterVars.Count-1].GetObject(false);
											if (ToExec < NextNodes.Length) {
												if (NextNodes[ToExec] >= 0 && NextNodes[ToExec] < AllNodes.Length) {
													if (AllNodes[NextNodes[ToExec]] != null) {
														AllNodes[NextNodes[ToExec]].Execute(GetNodeIndex(), ToExec, ref LastLoopNodes);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				} else if (bIsStruct) {
					//Execute Struct.
					ExecuteStruct();
				} else if (bIsMakeArray) {
					//Execute Make Array .
					ExecuteMakeArray();
				} else if (bIsMath) {
					if (MathType != MathType.N_Other) {
						ExecuteMath();
					}
				} else if (bIsSetter) {
					// We know we're executing a Variable Setter
					if (InnerVars[0].HasConnection()) {
						if (InnerVars[0].Node >= 0 && InnerVars[0].Node < AllNodes.Length) {
							Node SourceNode = AllNodes[InnerVars[0].Node];

							if (SourceNode.bIsStruct) {
								SourceNode.ExecuteStruct();
							}
							if (SourceNode.bIsMakeArray) {
								SourceNode.ExecuteMakeArray();
							}
							if (SourceNode.bIsMath) {
								if (SourceNode.MathType != MathType.N_Other) {
									SourceNode.ExecuteMath();
								}
							}

							Variable LinkVar = SourceNode.OuterVars[InnerVars[0].OuterIndex];
							OwnedVariable.SetObject(LinkVar.GetObject(false), false);
						}
					} else {
						OwnedVariable.SetObject(InnerVars[0].SerialisedVar.GetObject(false), false);
					}
					if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
						if (AllNodes[NextNodes[0]] != null) {
							AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);
						}
					}
				}
			}
		}

		/// <summary>
		/// Resolves the input value, then compares it with each case in order using object.Equals,
		/// and runs only the first match. For example, with cases [1, 2, 2] and value 2, only
		/// output 1 runs. A null value or no match runs nothing, because there is no default
		/// output.
		/// </summary>
		public void ExecuteSwitch(ref List<Node> LastLoopNodes) {
			if (NextNodes != null && NextNodes.Length > 0) {
				object InConnection = InnerVars[0].SerialisedVar.GetObject(false);
				if (InnerVars[0].HasConnection()) {
					if (InnerVars[0].Node >= 0 && InnerVars[0].Node < AllNodes.Length) {
						Node SourceNode = AllNodes[InnerVars[0].Node];
						
						if (SourceNode.bIsStruct) {
							SourceNode.ExecuteStruct();
						}
						if (SourceNode.bIsMakeArray) {
							SourceNode.ExecuteMakeArray();
						}
						if (SourceNode.bIsMath) {
							if (SourceNode.MathType != MathType.N_Other) {
								SourceNode.ExecuteMath();
							}
						}

						int Index = InnerVars[0].OuterIndex;
						if (Index < SourceNode.OuterVars.Count) {
							if (SourceNode.OuterVars[Index].GetObject(false) != null) {
								InConnection = AllNodes[InnerVars[0].Node].OuterVars[InnerVars[0].OuterIndex].GetObject(false);
							}
						} else {
							if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
								InConnection = AllVars[SourceNode.VariableIndex].GetObject(false);
							}
						}
					}
				}
				if (InConnection != null) {
					for (int i=0; i<SwitchVars.Count; i++) {
						if (object.Equals(SwitchVars[i].GetObject(false), InConnection)) {
							if (NextNodes[i] >= 0 && NextNodes[i] < AllNodes.Length) {
								if (AllNodes[NextNodes[i]] != null) {
									AllNodes[NextNodes[i]].Execute(GetNodeIndex(), i, ref LastLoopNodes);
								}
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Inputs are copied into the sub-graph's inner variables only when the counts match. The
		/// sub-graph then runs every entry node with the same loop list, so a break inside it can
		/// flag a loop outside. Outputs are copied back only when their counts match, and then
		/// NextNodes[0] continues.
		/// </summary>
		public void ExecuteSubGraph(ref List<Node> LastLoopNodes) {
			if (subGraph != null) {
				List<Variable> SubInVars = subGraph.GetInnerVariables();
				if (SubInVars.Count == InnerVars.Count) {
					for (int i=0; i<InnerVars.Count; i++) {
						if (InnerVars[i].Node >= 0 && InnerVars[i].Node < AllNodes.Length) {
							if (AllNodes[InnerVars[i].Node] != null){
								
								Node SourceNode = AllNodes[InnerVars[i].Node];
								
								if (SourceNode.bIsStruct) {
									SourceNode.ExecuteStruct();
								}
								if (SourceNode.bIsMakeArray) {
									SourceNode.ExecuteMakeArray();
								}
								if (SourceNode.bIsMath) {
									if (SourceNode.MathType != MathType.N_Other) {
										SourceNode.ExecuteMath();
									}
								}
								
								int Index = InnerVars[i].OuterIndex;
								if (Index < SourceNode.OuterVars.Count) {
									if (SourceNode.OuterVars[Index].GetObject(false) != null) {
										SubInVars[i].SetObject(AllNodes[InnerVars[i].Node].OuterVars[InnerVars[i].OuterIndex].GetObject(false), false);
									}
								} else {
									if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
										SubInVars[i].SetObject(AllVars[SourceNode.VariableIndex].GetObject(false), false);
									}
								}
							}
						} else {
							SubInVars[i].SetObject(InnerVars[i].SerialisedVar.GetObject(false), false);
						}
					}
				}

				foreach (Node t in subGraph.Nodes) {
					if (t.bIsEntry) {
						t.Execute(GetNodeIndex(), 0, ref LastLoopNodes);
					}
				}

				List<Variable> SubOutVars = subGraph.GetOuterVariables();
				if (OuterVars.Count == SubOutVars.Count) {
					for (int i=0; i<SubOutVars.Count; i++) {
						OuterVars[i].SetObject(SubOutVars[i].GetObject(false), false);
					}
				}
			}

			if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
				if (AllNodes[NextNodes[0]] != null) {
					AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);
				}
			}
		}

		/// <summary>
		/// Rebuilds the pins from the sub-graph's current variables. Clearing the lists drops every
		/// existing input connection and value on this node, so reconnect after calling it. A
		/// missing sub-graph is replaced by a new one holding a single entry node, and the pins are
		/// left as they are.
		/// </summary>
		public void FixSubGraphNode() {
			if (!bIsSubGraph) {
				return;
			}
			if (subGraph == null) {
				subGraph = new SubGraph();
				subGraph.Name = "New Sub Graph";
				subGraph.Nodes.Add (Node.CreateEntryInstance());
				Name = subGraph.Name;
			} else {
				Name = subGraph.Name;

				List<Variable> SubInVars = subGraph.GetInnerVariables();

				InnerVars.Clear();

				foreach (Variable SubIn in SubInVars) {
					InnerVars.Add (new Connection (System.Type.GetType (SubIn.VarType), SubIn.Name, SubIn.GetObject(false)));
				}

				List<Variable> SubOutVars = subGraph.GetOuterVariables();

				OuterVars.Clear();
				
				foreach (Variable SubOut in SubOutVars) {
					OuterVars.Add (new Variable (System.Type.GetType (SubOut.VarType), SubOut.Name, SubOut.IsArray));
				}
			}
		}

		public void ExecuteStruct() {
			if (!bIsStruct) {
				return;
			}

			if (StructType == null) {
				StructType = System.Type.GetType(ClassTypeName);
			}

			FieldInfo[] Fields = StructType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			// A constructor builds the struct only when each field has a matching input pin, and a
			// count mismatch leaves the output unchanged.
			if (bIsStructConstructor) {
				if (Fields.Length != InnerVars.Count) {
					return;
				}
				// NewStruct is a boxed instance, so FieldInfo.SetValue changes the box in place.
				// Unboxing into a typed local first would send each write to a copy and lose it.
				object NewStruct = Activator.CreateInstance(StructType);
				for (int i=0; i<Fields.Length; i++) {
					object val = InnerVars[i].SerialisedVar.GetObject(false);
					if (InnerVars[i].Node >= 0 && InnerVars[i].Node < AllNodes.Length) {
						if (AllNodes[InnerVars[i].Node] != null){
							
							Node SourceNode = AllNodes[InnerVars[i].Node];
							
							if (SourceNode.bIsStruct) {
								SourceNode.ExecuteStruct();
							}
							if (SourceNode.bIsMakeArray) {
								SourceNode.ExecuteMakeArray();
							}
							if (SourceNode.bIsMath) {
								if (SourceNode.MathType != MathType.N_Other) {
									SourceNode.ExecuteMath();
								}
							}
							
							int Index = InnerVars[i].OuterIndex;
							if (Index < SourceNode.OuterVars.Count) {
								if (SourceNode.OuterVars[Index].GetObject(false) != null) {
									val = AllNodes[InnerVars[i].Node].OuterVars[InnerVars[i].OuterIndex].GetObject(false);
								}
							} else {
								if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
									val = AllVars[SourceNode.VariableIndex].GetObject(false);
								}
							}
						}
					}
					Fields[i].SetValue(NewStruct, val);
				}
				OuterVars[0].SetObject (NewStruct, false);
			} else {
				if (Fields.Length != OuterVars.Count) {
					return;
				}
				object Struct = null;
				if (InnerVars[0].Node >= 0 && InnerVars[0].Node < AllNodes.Length) {
					if (AllNodes[InnerVars[0].Node] != null) {
						Node SourceNode = AllNodes[InnerVars[0].Node];
						
						if (SourceNode.bIsStruct) {
							SourceNode.ExecuteStruct();
						}
						if (SourceNode.bIsMakeArray) {
							SourceNode.ExecuteMakeArray();
						}
						if (SourceNode.bIsMath) {
							if (SourceNode.MathType != MathType.N_Other) {
								SourceNode.ExecuteMath();
							}
						}
						
						int Index = InnerVars[0].OuterIndex;
						if (Index < SourceNode.OuterVars.Count) {
							if (SourceNode.OuterVars[Index].GetObject(false) != null) {
								Struct = AllNodes[InnerVars[0].Node].OuterVars[InnerVars[0].OuterIndex].GetObject(false);
							}
						} else {
							if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
								Struct = AllVars[SourceNode.VariableIndex].GetObject(false);
							}
						}
					}
				}
				if (Struct != null) {
					for (int i=0; i<Fields.Length; i++) {
						OuterVars[i].SetObject(Fields[i].GetValue(Struct), false);
					}
				}
			}
		}

		/// <summary>
		/// Fills an array of the element type from the pins, using the same connected-source
		/// resolution as elsewhere, then copies it into an object[] for the output. Three int pins
		/// 1, 2 and 3 therefore produce object[]{1, 2, 3}, not an int[].
		/// </summary>
		public void ExecuteMakeArray() {
			if (!bIsMakeArray) {
				return;
			}
			if (ArrayType == null) {
				ArrayType = System.Type.GetType(ClassTypeName);
			}
			if (NormalType == null) {
				NormalType = ArrayType.GetElementType();
			}

			System.Array NewArray = System.Array.CreateInstance(NormalType, InnerVars.Count);
			for (int i=0; i<InnerVars.Count; i++) {
				object val = InnerVars[i].SerialisedVar.GetObject(false);
				if (InnerVars[i].Node >= 0 && InnerVars[i].Node < AllNodes.Length) {
					if (AllNodes[InnerVars[i].Node] != null) {
						Node SourceNode = AllNodes[InnerVars[i].Node];
						
						if (SourceNode.bIsStruct) {
							SourceNode.ExecuteStruct();
						}
						if (SourceNode.bIsMakeArray) {
							SourceNode.ExecuteMakeArray();
						}
						if (SourceNode.bIsMath) {
							if (SourceNode.MathType != MathType.N_Other) {
								SourceNode.ExecuteMath();
							}
						}
						
						int Index = InnerVars[i].OuterIndex;
						if (Index < SourceNode.OuterVars.Count) {
							if (SourceNode.OuterVars[Index].GetObject(false) != null) {
								val = AllNodes[InnerVars[i].Node].OuterVars[InnerVars[i].OuterIndex].GetObject(false);
							}
						} else {
							if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
								val = AllVars[SourceNode.VariableIndex].GetObject(false);
							}
						}
					}
				}
				NewArray.SetValue(val, i);
			}

			List<object> OArr = new List<object> ();

			for (int i=0; i<NewArray.Length; i++) {
				OArr.Add(NewArray.GetValue(i));		
			}

			OuterVars[0].SetObject(OArr.ToArray(), false);
		}

		/// <summary>
		/// Performs the call path of Execute without exec flow: inputs are resolved, the method is
		/// invoked, the result goes to the last output and out or ref values are written back.
		/// Every exception is swallowed. Consumers call it each time they read, so the result is
		/// recomputed on every read.
		/// </summary>
		public void ExecuteMath() {
			
			if (Instance == null) {
				Instance = System.Type.GetType(ClassTypeName);
			}
			if (MethodTypeNames != null && MethodTypeNames.Length > 0) {
				if (Params == null) {
					Params = new Type[MethodTypeNames.Length];
					for (int i=0; i<Params.Length; i++) {
						Params[i] = System.Type.GetType(MethodTypeNames[i]);
					}
				}
				if (Info == null) {
					Info = Instance.GetMethod(MemberName, Params);
				}
			} else if (Info == null) {
				Info = Instance.GetMethod(MemberName);
			}

			List<object> ParamList = new List<object> ();
			
			for (int i=0; i<InnerVars.Count; i++) {
				ParamList.Add(InnerVars[i].SerialisedVar.GetObject(false));
			}
			
			object[] Parameters = ParamList.ToArray();
			
			int Index = 0;
			
			for (int i=0; i<Parameters.Length; i++) {
				if (InnerVars[Index].Node >= 0 && InnerVars[Index].Node < AllNodes.Length) {
					if (AllNodes[InnerVars[Index].Node] != null){
						
						Node SourceNode = AllNodes[InnerVars[Index].Node];
						
						if (SourceNode.bIsStruct) {
							SourceNode.ExecuteStruct();
						}
						if (SourceNode.bIsMakeArray) {
							SourceNode.ExecuteMakeArray();
						}
						if (SourceNode.bIsMath) {
							if (SourceNode.MathType != MathType.N_Other) {
								SourceNode.ExecuteMath();
							}
						}
						
						int OuterIndex = InnerVars[Index].OuterIndex;
						if (OuterIndex < SourceNode.OuterVars.Count) {
							if (SourceNode.OuterVars[OuterIndex].GetObject(false) != null) {
								Parameters[i] = AllNodes[InnerVars[Index].Node].OuterVars[InnerVars[Index].OuterIndex].GetObject(false);
							}
						} else {
							if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
								Parameters[i] = AllVars[SourceNode.VariableIndex].GetObject(false);
							}
						}
					}
				}
				Index++;
			}
			
			if (bIsStatic) {
				try {
					object val = Info.Invoke(null, Parameters);
					if (bIsRetVal) {
						OuterVars[OuterVars.Count-1].SetObject(val, false);
					}
				} catch { 
				}
			} else {
				object EventTarget = Target.SerialisedVar.GetObject(false);
				if (Target.HasConnection()) {
					if (Target.Node >= 0 && Target.Node < AllNodes.Length) {
						if (AllNodes[Target.Node] != null){
							
							Node SourceNode = AllNodes[Target.Node];
							
							if (SourceNode.bIsStruct) {
								SourceNode.ExecuteStruct();
							}
							if (SourceNode.bIsMakeArray) {
								SourceNode.ExecuteMakeArray();
							}
							if (SourceNode.bIsMath) {
								if (SourceNode.MathType != MathType.N_Other) {
									SourceNode.ExecuteMath();
								}
							}
							
							int OuterIndex = Target.OuterIndex;
							if (OuterIndex < SourceNode.OuterVars.Count) {
								if (SourceNode.OuterVars[OuterIndex].GetObject(false) != null) {
									EventTarget = AllNodes[Target.Node].OuterVars[Target.OuterIndex].GetObject(false);
								}
							} else {
								if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
									EventTarget = AllVars[SourceNode.VariableIndex].GetObject(false);
								}
							}
						}
					}
				}
				if (EventTarget != null) {
					try {
						object val = Info.Invoke(EventTarget, Parameters);
						if (bIsRetVal) {
							OuterVars[OuterVars.Count-1].SetObject(val, false);
						}
					} catch { 
					}
				}
			}
			
			int OArr = 0;
			
			// Out and ref arguments are written back as in Execute.
			for (int i=0; i<Parameters.Length; i++) {
				if (Info.GetParameters()[i].IsOut || Info.GetParameters()[i].ParameterType.IsByRef) {
					OuterVars[OArr].SetObject(Parameters[i], false);
					OArr++;
				}
			}
		}

		/**	For Loop **/
		public void ExecuteForLoop(int FromIndex, int FromExeIndex, List<Node> LastLoopNodes) {
			if (LastLoopNodes == null) {
				LastLoopNodes = new List<Node>();
			}
			
			LastLoopNodes.Add(this);

			if (Instance == null) {
				Instance = System.Type.GetType(ClassTypeName);
			}
			if (MethodTypeNames != null && MethodTypeNames.Length > 0) {
				if (Params == null) {
					Params = new Type[MethodTypeNames.Length];
					for (int i=0; i<Params.Length; i++) {
						Params[i] = System.Type.GetType(MethodTypeNames[i]);
					}
				}
				if (Info == null) {
					Info = Instance.GetMethod(MemberName, Params);
				}
			} else if (Info == null) {
				Info = Instance.GetMethod(MemberName);
			}
			
			List<object> ParamList = new List<object> ();
			
			for (int i=0; i<InnerVars.Count; i++) {
				ParamList.Add(InnerVars[i].SerialisedVar.GetObject(false));
			}
			
			object[] Parameters = ParamList.ToArray();

			GetParams(Info, ref Parameters);

			if (HasMultiExecutes) {
				if (OuterVars.Count > 0) {
					// A loop runs only with exactly two exec outputs, the body at 0 and completion
					// at 1.
					if (NextNodes.Length == 2) {
						bool bBroke = false;

						if (0 < NextNodes.Length) {
							if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
								if (AllNodes[NextNodes[0]] != null) {

									// The bounds are read once, before the loop. The GetParams
									// refresh after each pass does not change the iteration count;
									// for example, start 0, end 3 and step 1 runs the body with 0,
									// 1, 2 and 3. A step of zero or below with start at most end
									// repeats until Break is called.
									double FirstNum = (double)Convert.ChangeType(Parameters[0], typeof(double));
									double SecondNum = (double)Convert.ChangeType(Parameters[1], typeof(double));
									double ThirdNum = (double)Convert.ChangeType(Parameters[2], typeof(double));

									for (double i = FirstNum; i <= SecondNum || bShouldBreak; i+= ThirdNum) {

										// Break requests are checked at the top of each pass, and
										// once more after the last, so the body that called Break
										// finishes its current run first; the flag is cleared here
										// so the next run of this loop starts fresh.
										if (bShouldBreak) {
											bBroke = true;
											bShouldBreak = false;
											break;
										}
										
										// The counter is converted to the type of the first
										// output, so an int output receives 0, 1, 2 rather than
										// doubles.
										OuterVars[0].SetObject(Convert.ChangeType(i, System.Type.GetType(OuterVars[0].VarType)), false);

										AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);

										GetParams(Info, ref Parameters);
									}
									
									if (LastLoopNodes != null) {
										if (LastLoopNodes.Count > 0 && LastLoopNodes.Contains(this)) {
											LastLoopNodes.Remove(this);
										}
									}
								}
							}
						}
						// The completion output runs only when the loop ended normally, not
						// through Break.
						if (!bBroke) {
							if (1 < NextNodes.Length) {
								if (NextNodes[1] >= 0 && NextNodes[1] < AllNodes.Length) {
									if (AllNodes[NextNodes[1]] != null) {
										AllNodes[NextNodes[1]].Execute(GetNodeIndex(), 1, ref LastLoopNodes);
									}
								}
							}
						}
					}
				}
			}

			// This repeats the earlier removal for paths that skipped the loop body; after the
			// first removal it finds nothing.
			if (LastLoopNodes != null) {
				if (LastLoopNodes.Count > 0 && LastLoopNodes.Contains(this)) {
					LastLoopNodes.Remove(this);
				}
			}
		}
		
		/**	ForEach Loop **/
		public void ExecuteForEachLoop(int FromIndex, int FromExeIndex, List<Node> LastLoopNodes) {
			if (LastLoopNodes == null) {
				LastLoopNodes = new List<Node>();
			}
			
			LastLoopNodes.Add(this);
			
			if (Instance == null) {
				Instance = System.Type.GetType(ClassTypeName);
			}
			if (MethodTypeNames != null && MethodTypeNames.Length > 0) {
				if (Params == null) {
					Params = new Type[MethodTypeNames.Length];
					for (int i=0; i<Params.Length; i++) {
						Params[i] = System.Type.GetType(MethodTypeNames[i]);
					}
				}
				if (Info == null) {
					Info = Instance.GetMethod(MemberName, Params);
				}
			} else if (Info == null) {
				Info = Instance.GetMethod(MemberName);
			}

			List<object> ParamList = new List<object> ();
			
			for (int i=0; i<InnerVars.Count; i++) {
				ParamList.Add(InnerVars[i].SerialisedVar.GetObject(false));
			}
			
			object[] Parameters = ParamList.ToArray();
			
			GetParams(Info, ref Parameters);
			
			if (HasMultiExecutes) {
				if (OuterVars.Count > 0) {
					if (NextNodes.Length == 2) {
						bool bBroke = false;
						
						if (0 < NextNodes.Length) {
							if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
								if (AllNodes[NextNodes[0]] != null) {
									
									int FirstNum = 0;
									int SecondNum = Helper.GetArrayLength(Parameters[0]);

									// GetValueInfo is cached from the runtime type of the first
									// array seen and reused on later runs, so it assumes the input
									// keeps the same type.
									if (GetValueInfo == null && Parameters[0] != null) {
										GetValueInfo = Parameters[0].GetType().GetMethod("GetValue", new Type[]{typeof(int)});
									}

									if (GetValueInfo != null) {
										for (int i = FirstNum; i < SecondNum || bShouldBreak; i ++) {

											if (bShouldBreak) {
												bBroke = true;
												bShouldBreak = false;
												break;
											}

											if (Parameters[0] != null) {
												object res = GetValueInfo.Invoke (Parameters [0], new object[] {i});
												if (res != null) {
													OuterVars[0].SetObject(res, false);
												} else {
													OuterVars[0].SetObject(null, false);
												}
											}

											OuterVars[1].SetObject(Convert.ChangeType(i, System.Type.GetType(OuterVars[1].VarType)), false);
											
											AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);
											
											GetParams(Info, ref Parameters);
										}
									}
									
									if (LastLoopNodes != null) {
										if (LastLoopNodes.Count > 0 && LastLoopNodes.Contains(this)) {
											LastLoopNodes.Remove(this);
										}
									}
								}
							}
						}
						if (!bBroke) {
							if (1 < NextNodes.Length) {
								if (NextNodes[1] >= 0 && NextNodes[1] < AllNodes.Length) {
									if (AllNodes[NextNodes[1]] != null) {
										AllNodes[NextNodes[1]].Execute(GetNodeIndex(), 1, ref LastLoopNodes);
									}
								}
							}
						}
					}
				}
			}
			
			if (LastLoopNodes != null) {
				if (LastLoopNodes.Count > 0 && LastLoopNodes.Contains(this)) {
					LastLoopNodes.Remove(this);
				}
			}
		}
		
		/**	While Loop **/
		public void ExecuteWhileLoop(int FromIndex, int FromExeIndex, List<Node> LastLoopNodes) {
			if (LastLoopNodes == null) {
				LastLoopNodes = new List<Node>();
			}
			
			LastLoopNodes.Add(this);
			
			if (Instance == null) {
				Instance = System.Type.GetType(ClassTypeName);
			}
			if (MethodTypeNames != null && MethodTypeNames.Length > 0) {
				if (Params == null) {
					Params = new Type[MethodTypeNames.Length];
					for (int i=0; i<Params.Length; i++) {
						Params[i] = System.Type.GetType(MethodTypeNames[i]);
					}
				}
				if (Info == null) {
					Info = Instance.GetMethod(MemberName, Params);
				}
			} else if (Info == null) {
				Info = Instance.GetMethod(MemberName);
			}
			
			List<object> ParamList = new List<object> ();
			
			for (int i=0; i<InnerVars.Count; i++) {
				ParamList.Add(InnerVars[i].SerialisedVar.GetObject(false));
			}
			
			object[] Parameters = ParamList.ToArray();
			
			GetParams(Info, ref Parameters);
			
			if (HasMultiExecutes) {
				if (OuterVars.Count > 0) {
					if (NextNodes.Length == 2) {
						bool bBroke = false;
						
						if (0 < NextNodes.Length) {
							if (NextNodes[0] >= 0 && NextNodes[0] < AllNodes.Length) {
								if (AllNodes[NextNodes[0]] != null) {
									
									bool Num = (bool)Convert.ChangeType(Parameters[0], typeof(bool));
									
									while(Num || bShouldBreak) {

										if (bShouldBreak) {
											bBroke = true;
											bShouldBreak = false;
											break;
										}

										AllNodes[NextNodes[0]].Execute(GetNodeIndex(), 0, ref LastLoopNodes);
										
										GetParams(Info, ref Parameters);
										
										Num = (bool)Convert.ChangeType(Parameters[0], typeof(bool));
									}
									
									if (LastLoopNodes != null) {
										if (LastLoopNodes.Count > 0 && LastLoopNodes.Contains(this)) {
											LastLoopNodes.Remove(this);
										}
									}
								}
							}
						}
						if (!bBroke) {
							if (1 < NextNodes.Length) {
								if (NextNodes[1] >= 0 && NextNodes[1] < AllNodes.Length) {
									if (AllNodes[NextNodes[1]] != null) {
										AllNodes[NextNodes[1]].Execute(GetNodeIndex(), 1, ref LastLoopNodes);
									}
								}
							}
						}
					}
				}
			}
			
			if (LastLoopNodes != null) {
				if (LastLoopNodes.Count > 0 && LastLoopNodes.Contains(this)) {
					LastLoopNodes.Remove(this);
				}
			}
		}

		/// <summary>
		/// Refreshes the arguments from connected sources and leaves unconnected entries as they
		/// were. It then copies parameters marked IsOut to the outputs from index 0; unlike
		/// Execute, ref parameters are not copied.
		/// </summary>
		private void GetParams(MethodInfo Info, ref object[] Parameters) {
			int InnerIndex = 0;
			
			for (int i=0; i<Parameters.Length; i++) {
				if (InnerVars[InnerIndex].Node >= 0 && InnerVars[InnerIndex].Node < AllNodes.Length) {
					if (AllNodes[InnerVars[InnerIndex].Node] != null){
						
						Node SourceNode = AllNodes[InnerVars[InnerIndex].Node];
						
						if (SourceNode.bIsStruct) {
							SourceNode.ExecuteStruct();
						}
						if (SourceNode.bIsMakeArray) {
							SourceNode.ExecuteMakeArray();
						}
						if (SourceNode.bIsMath) {
							if (SourceNode.MathType != MathType.N_Other) {
								SourceNode.ExecuteMath();
							}
						}
						
						int Index = InnerVars[InnerIndex].OuterIndex;
						if (Index < SourceNode.OuterVars.Count) {
							if (SourceNode.OuterVars[Index].GetObject(false) != null) {
								Parameters[i] = AllNodes[InnerVars[InnerIndex].Node].OuterVars[InnerVars[InnerIndex].OuterIndex].GetObject(false);
							}
							} else {
							if (AllVars[SourceNode.VariableIndex] != null && AllVars[SourceNode.VariableIndex].GetObject(false) != null) {
								Parameters[i] = AllVars[SourceNode.VariableIndex].GetObject(false);
							}
						}
					}
				}
				InnerIndex++;
			}
			
			int OutIndex = 0;
			
			for (int i=0; i<Parameters.Length; i++) {
				if (Info.GetParameters()[i].IsOut) {
					OuterVars[OutIndex].SetObject(Parameters[i], false);
					OutIndex++;
				}
			}
		}

		/// <summary>
		/// Only sets the flag. The loop sees it at the top of its next pass, or on its final
		/// condition check, then clears it and skips the completion output.
		/// </summary>
		public void Break() {
			bShouldBreak = true;
		}
	}
}

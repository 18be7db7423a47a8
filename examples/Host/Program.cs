using Nodus;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Does the engine's part for one graph: fills it the way the editor leaves it, then plays it by
	/// sending the engine's messages.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			Graph graph = new Graph();
			SubGraph Nodes = graph.subGraph;
			Nodes.Variables.Add(new Variable(typeof(float), "Last Delta"));

			// Start: log, set the variable from a literal, log it through its getter.
			int Getter = Add(Nodes, Node.CreateInstance(Nodes.Variables[0], 0, false, graph));
			int Start = AddEvent(Nodes, graph, "OnBegin");
			int Setter = Add(Nodes, Node.CreateInstance(Nodes.Variables[0], 0, true, graph));
			Nodes.Nodes[Setter].InnerVars[0].SerialisedVar.SetObject(0f);
			Chain(Nodes, Start, Log(Nodes, "Start: Last Delta set to"), Setter, Log(Nodes, null, Getter, 0));

			// Tick: set the variable from the event's delta time, log it through its getter.
			int Tick = AddEvent(Nodes, graph, "OnTick");
			int TickSetter = Add(Nodes, Node.CreateInstance(Nodes.Variables[0], 0, true, graph));
			Nodes.Nodes[TickSetter].InnerVars[0].Node = Tick;
			Chain(Nodes, Tick, TickSetter, Log(Nodes, "Tick: Last Delta set to"), Log(Nodes, null, Getter, 0));

			int HUD = AddEvent(Nodes, graph, "OnHUD");
			Chain(Nodes, HUD, Log(Nodes, "HUD: screen size"), Log(Nodes, null, HUD, 0), Log(Nodes, null, HUD, 1));

			int Trigger = AddEvent(Nodes, graph, "OnTrigger");
			Chain(Nodes, Trigger, Log(Nodes, "Trigger Enter: other collider"), Log(Nodes, null, Trigger, 0));

			int Receiver = AddEvent(Nodes, graph, "OnBroadcast");
			Nodes.Nodes[Receiver].InnerVars[0].SerialisedVar.SetObject("Greet");
			Chain(Nodes, Receiver, Log(Nodes, "Receive Broadcast: message"), Log(Nodes, null, Receiver, 0));

			Application.isPlaying = true;
			graph.SendMessage("Awake");
			graph.SendMessage("Start");
			Time.deltaTime = 0.016f;
			graph.SendMessage("Update");
			Time.deltaTime = 0.033f;
			graph.SendMessage("Update");
			Screen.width = 1920;
			Screen.height = 1080;
			graph.SendMessage("OnGUI");
			graph.SendMessage("OnTriggerEnter", new Collider());
			graph.Broadcast("Greet", new object[0]);
			graph.Broadcast("Ignored", new object[0]);
		}

		private static int Add(SubGraph Nodes, Node NewNode)
		{
			Nodes.Nodes.Add(NewNode);
			return Nodes.Nodes.Count - 1;
		}

		private static int AddEvent(SubGraph Nodes, Graph graph, string EventName)
		{
			return Add(Nodes, Node.CreateInstance(typeof(Graph).GetEvent(EventName), graph));
		}

		/// <summary>
		/// A Debug.Log node whose message is a literal, or the output OuterIndex of node Source.
		/// </summary>
		private static int Log(SubGraph Nodes, string Literal, int Source = -1, int OuterIndex = 0)
		{
			Node LogNode = Node.CreateInstance(typeof(UnityEngine.Debug).GetMethod("Log"));
			if (Literal != null)
			{
				LogNode.InnerVars[0].SerialisedVar.SetObject(Literal);
			}
			LogNode.InnerVars[0].Node = Source;
			LogNode.InnerVars[0].OuterIndex = OuterIndex;
			return Add(Nodes, LogNode);
		}

		private static void Chain(SubGraph Nodes, params int[] Indices)
		{
			for (int i = 0; i < Indices.Length - 1; i++)
			{
				Nodes.Nodes[Indices[i]].NextNodes[0] = Indices[i + 1];
			}
		}
	}
}

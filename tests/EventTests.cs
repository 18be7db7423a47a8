/*
 * Tests event nodes end to end. Each test adds event nodes through TestGraph and chains record
 * nodes after them. It then drives the graph with engine messages or direct calls and compares
 * Recorder.Values, in order, with what each event should have delivered.
 */
using UnityEngine;
using Xunit;

namespace Nodus.Tests
{
	public class EventTests
	{
		[Fact]
		public void StartRunsChainWithLiteralAndConnectedInputs()
		{
			TestGraph G = new TestGraph();
			// Total starts at 1. Add gives 2 + 3 = 5, which reaches Increase through its connected
			// pin 0, so Total ends at 6. The recorded output of Increase is also expected to be 6.
			Counter Target = new Counter { Total = 1 };
			int Start = G.Event("OnBegin");
			int Add = G.Method(typeof(Recorder), "Add", 2, 3);
			int Increase = G.Method(typeof(Counter), "Increase");
			G.Nodes[Increase].Target.SerialisedVar.SetObject(Target);
			G.Connect(Increase, 0, Add, 0);
			G.Chain(Start, Add, Increase, G.Record(Increase, 0));

			G.Play();

			Assert.Equal(6, Target.Total);
			Assert.Equal(new object[] { 6 }, Recorder.Values);
		}

		[Fact]
		public void EngineEventsDeliverTheirArguments()
		{
			TestGraph G = new TestGraph();
			int Tick = G.Event("OnTick");
			int HUD = G.Event("OnHUD");
			G.Chain(Tick, G.Record(Tick, 0));
			// HUD outputs 0 and 1 are the screen width and height.
			G.Chain(HUD, G.Record(HUD, 0), G.Record(HUD, 1));
			foreach (string Name in new[] { "OnTrigger", "OnTrigger2D", "OnCollision", "OnCollision2D" })
			{
				int Event = G.Event(Name);
				G.Chain(Event, G.Record(Event, 0));
			}
			Collider Other = new Collider();
			Collider2D Other2D = new Collider2D();
			Collision Hit = new Collision();
			Collision2D Hit2D = new Collision2D();
			Time.deltaTime = 0.5f;
			Screen.width = 800;
			Screen.height = 600;

			G.Play("Update");
			G.Graph.SendMessage("OnGUI");
			G.Graph.SendMessage("OnTriggerEnter", Other);
			G.Graph.SendMessage("OnTriggerEnter2D", Other2D);
			G.Graph.SendMessage("OnCollisionEnter", Hit);
			G.Graph.SendMessage("OnCollisionEnter2D", Hit2D);

			// The values are expected in the order the messages were sent, one for each event.
			Assert.Equal(new object[] { 0.5f, 800f, 600f, Other, Other2D, Hit, Hit2D }, Recorder.Values);
		}

		[Fact]
		public void BroadcastRunsOnlyTheMatchingReceiver()
		{
			TestGraph G = new TestGraph();
			foreach (string Listener in new[] { "Open", "Close" })
			{
				int Receiver = G.Event("OnBroadcast");
				// The listener name is the receiver's inner pin 0. Output 0 is the broadcast name,
				// and output 1 is the same args array instance.
				G.Nodes[Receiver].InnerVars[0].SerialisedVar.SetObject(Listener);
				G.Chain(Receiver, G.Record(Receiver, 0), G.Record(Receiver, 1));
			}
			object[] Args = { 7 };

			G.Play(null);
			G.Graph.Broadcast("Close", Args);
			G.Graph.Broadcast(null, Args);

			Assert.Equal(new object[] { "Close", Args }, Recorder.Values);
		}

		[Fact]
		public void EventOfAnotherObjectRunsThroughTheTargetPin()
		{
			TestGraph G = new TestGraph();
			Emitter Source = new Emitter();
			// The event belongs to Emitter rather than Graph, so the node subscribes to the
			// Emitter on its Target pin.
			int Fired = G.Add(Node.CreateInstance(typeof(Emitter).GetEvent("Fired"), G.Graph));
			G.Nodes[Fired].Target.SerialisedVar.SetObject(Source);
			G.Chain(Fired, G.Record(Fired, 0));

			G.Play(null);
			Source.Fire(2.5f);

			Assert.Equal(new object[] { 2.5f }, Recorder.Values);
		}

		[Fact]
		public void EventWithNoTargetLogsAndSubscribesNothing()
		{
			TestGraph G = new TestGraph();
			// With an empty Target pin nothing is subscribed. Firing another Emitter records
			// nothing, and "No Event Target" is logged as info.
			int Fired = G.Add(Node.CreateInstance(typeof(Emitter).GetEvent("Fired"), G.Graph));
			G.Chain(Fired, G.Record("ran"));

			G.Play(null);
			new Emitter().Fire(1f);

			Assert.Empty(Recorder.Values);
			Assert.Contains(NDebug.Messages, M => M.Key == "No Event Target" && M.Value == NMessageType.Info);
		}

		[Fact]
		public void FiringAgainReplacesTheEventNodesDebugRecord()
		{
			TestGraph G = new TestGraph();
			G.Event("OnBegin");
			int Tick = G.Event("OnTick");

			G.Play("Update");
			G.Graph.SendMessage("Update");
			NDebug.LogWarning("careful");

			// One record is expected: the second Update replaces the Tick node's first record, and
			// the OnBegin node adds none. FromIndex -1 and FromExeIndex 0 mark a run that started
			// at an event.
			NNodeDebug Record = Assert.Single(NDebug.NodeDebugs);
			Assert.Equal(new object[] { G.Graph.GUID, G.Graph.subGraph.GUID, Tick, "Tick", -1, 0 },
				new object[] { Record.GraphGUID, Record.SubGraphGUID, Record.NodeIndex, Record.Name, Record.FromIndex, Record.FromExeIndex });
			Assert.Equal(NMessageType.Warning, Assert.Single(NDebug.Messages).Value);
		}
	}
}

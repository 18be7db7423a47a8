/*
 * Turns the engine's messages into graph events. Each message method raises the matching NEVENT
 * event with the message's arguments, so any event node subscribed to that event runs. Awake must
 * be delivered before anything else, because it binds the subgraph to this component and sets up
 * its nodes. An event with no subscribers stays null, and its message then does nothing.
 */
using System;
using UnityEngine;

namespace Nodus
{
	/// <summary>
	/// The component the engine calls: it binds its graph on Awake and raises the graph events from
	/// the engine's messages.
	/// </summary>
	public sealed class Graph : MonoBehaviour
	{
		///The GUID to uniquely identify this Graph.
		public string GUID = Guid.NewGuid().ToString();

		///The graph this component runs.
		public SubGraph subGraph = new SubGraph();

		[NEVENT(IsGraphEvent = true, DisplayName = "Start", Summary = "Runs once when the graph starts")]
		public event StandardHandler OnBegin;

		[NEVENT(IsGraphEvent = true, DisplayName = "Tick", Summary = "Runs every frame with the frame's elapsed time")]
		public event TickHandler OnTick;

		[NEVENT(IsGraphEvent = true, IsGUI = true, DisplayName = "HUD", Summary = "Runs when the HUD is drawn, with the screen size")]
		public event HUDHandler OnHUD;

		[NEVENT(IsGraphEvent = true, DisplayName = "Trigger Enter", Summary = "Runs when another collider enters this trigger")]
		public event ColliderHandler OnTrigger;

		[NEVENT(IsGraphEvent = true, DisplayName = "Trigger Enter 2D", Summary = "Runs when another 2D collider enters this trigger")]
		public event ColliderHandler2D OnTrigger2D;

		[NEVENT(IsGraphEvent = true, DisplayName = "Collision Enter", Summary = "Runs when a physics contact begins")]
		public event CollisionHandler OnCollision;

		[NEVENT(IsGraphEvent = true, DisplayName = "Collision Enter 2D", Summary = "Runs when a 2D physics contact begins")]
		public event CollisionHandler2D OnCollision2D;

		[NEVENT(IsGraphEvent = true, IsReceiver = true, DisplayName = "Receive Broadcast", Summary = "Runs when a broadcast with the Listener Name is sent")]
		public event BroadcastHandler OnBroadcast;

		private void Awake()
		{
			// The owner is set before the nodes are set up, and both happen before the Start,
			// Update and other messages reach this component.
			subGraph.Owner = this;
			subGraph.SetUpNodes();
		}

		private void Start()
		{
			OnBegin?.Invoke();
		}

		private void Update()
		{
			// The delta is read when the message arrives. The host example sets 0.016 and then
			// 0.033 before its two Update messages.
			OnTick?.Invoke(Time.deltaTime);
		}

		private void OnGUI()
		{
			// The event tests set the screen to 800 by 600 and expect the HUD outputs to arrive as
			// 800f and 600f.
			OnHUD?.Invoke(Screen.width, Screen.height);
		}

		private void OnTriggerEnter(Collider other)
		{
			OnTrigger?.Invoke(other);
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			OnTrigger2D?.Invoke(other);
		}

		private void OnCollisionEnter(Collision collision)
		{
			OnCollision?.Invoke(collision);
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			OnCollision2D?.Invoke(collision);
		}

		[NFUNCTION(Category = "Standard", DisplayName = "Broadcast", Summary = "Sends a named message to the receivers listening for that name")]
		public void Broadcast(string Name, object[] objects)
		{
			// Every subscriber gets the name and the arguments. The event tests expect only the
			// receiver whose listener name equals Name to run, and a null name to run none.
			OnBroadcast?.Invoke(Name, objects);
		}
	}
}

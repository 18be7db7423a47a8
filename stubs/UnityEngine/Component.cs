// Stands in for the Unity engine, which is the host and is not rebuilt here.
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// An engine object attached to a game object.
	/// </summary>
	public class Component : Object
	{
		/// <summary>
		/// Calls this component's method of that name, public or not, the way the engine delivers
		/// Awake, Start, Update and the other messages to a script.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			MethodInfo Method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (Method == null)
			{
				return;
			}
			Method.Invoke(this, Method.GetParameters().Length == 0 ? null : new object[] { value });
		}
	}
}

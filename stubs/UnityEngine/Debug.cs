// Stands in for the Unity engine, which is the host and is not rebuilt here.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Writes messages to the console.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}
	}
}

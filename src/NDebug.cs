using System.Collections.Generic;

namespace Nodus
{
	/// <summary>
	/// Keeps the latest run record of each node and the messages for the console.
	/// </summary>
	public static class NDebug
	{
		public static List<NNodeDebug> NodeDebugs = new List<NNodeDebug>();
		public static List<KeyValuePair<string, NMessageType>> Messages = new List<KeyValuePair<string, NMessageType>>();

		/// <summary>
		/// Keeps New in place of the node's previous record Old, and returns New.
		/// </summary>
		public static NNodeDebug Add(NNodeDebug New, NNodeDebug Old)
		{
			int Index = NodeDebugs.IndexOf(Old);
			if (Index >= 0)
			{
				NodeDebugs[Index] = New;
			}
			else
			{
				NodeDebugs.Add(New);
			}
			return New;
		}

		public static void Log(string Message)
		{
			Messages.Add(new KeyValuePair<string, NMessageType>(Message, NMessageType.Info));
			UnityEngine.Debug.Log(Message);
		}

		public static void LogWarning(string Message)
		{
			Messages.Add(new KeyValuePair<string, NMessageType>(Message, NMessageType.Warning));
			UnityEngine.Debug.LogWarning(Message);
		}
	}
}

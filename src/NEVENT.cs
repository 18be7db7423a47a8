using System;

namespace Nodus
{
	/// <summary>
	/// Marks an event that can be made into an event node.
	/// </summary>
	[AttributeUsage(AttributeTargets.Event)]
	public sealed class NEVENT : Attribute
	{
		public string DisplayName = string.Empty;
		public string Summary = string.Empty;
		public string[] HidePins;
		public bool Hidden;
		public bool IsGraphEvent;
		public bool IsGUI;
		public bool IsReceiver;
	}
}

using System;

namespace Nodus
{
	///Used by the Editor Console to filter messages.
	public enum NMessageType
	{
		/// <summary>
		/// Ordered from no message up to error severity.
		/// </summary>
		None,
		Info,
		Test,
		Warning,
		Error,
	}
}

using System;

namespace Nodus
{
	/// <summary>
	/// Holds a type that is meant to be T or derived from T.
	/// </summary>
	[Serializable]
	public sealed class SubTypeOf<T>
	{
		public Type Type;
	}
}

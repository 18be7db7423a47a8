// Stands in for the Unity engine, which is the host and is not rebuilt here.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a serialised field out of the inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspectorAttribute : Attribute
	{
	}
}

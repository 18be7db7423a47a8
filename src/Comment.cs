using System;
using UnityEngine;

namespace Nodus
{
	/// <summary>
	/// A comment box drawn on a graph.
	/// </summary>
	[Serializable]
	public sealed class Comment
	{
		public string Text = string.Empty;
		public Rect Position = new Rect();

		public Comment DeepCopy()
		{
			return new Comment { Text = Text, Position = new Rect(Position) };
		}
	}
}

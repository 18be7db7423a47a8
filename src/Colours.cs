using System;
using UnityEngine;

namespace Nodus
{
	/// <summary>
	/// The colours nodes are drawn in.
	/// </summary>
	public static class Colours
	{
		public static Color MathColour = new Color(0.2f, 0.7f, 0.3f, 1f);
		public static Color BoolColour = new Color(0.8f, 0.2f, 0.2f, 1f);
		public static Color EventColour = new Color(0.9f, 0.5f, 0.1f, 1f);
		public static Color NodusColour = new Color(0.5f, 0.3f, 0.8f, 1f);
		public static Color StructColour = new Color(0.2f, 0.4f, 0.9f, 1f);
		public static Color FunctionColour = new Color(0.6f, 0.6f, 0.6f, 1f);

		/// <summary>
		/// Picks the colour for a data type: bool, numbers, other value types, then everything else.
		/// </summary>
		public static Color GetRelevantColour(Type DataType)
		{
			if (DataType == typeof(bool))
			{
				return BoolColour;
			}
			if (DataType != null && DataType.IsPrimitive && DataType != typeof(char))
			{
				return MathColour;
			}
			if (DataType != null && DataType.IsValueType)
			{
				return StructColour;
			}
			return FunctionColour;
		}
	}
}

using System;

namespace Nodus
{
	/// <summary>
	/// Marks a method that can be made into a node, and says how that node looks and runs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NFUNCTION : Attribute
	{
		public string Category = string.Empty;
		public string DisplayName = string.Empty;
		public string Summary = string.Empty;
		public string BGDisplay = string.Empty;
		public MathType MathType = MathType.N_Arithmetic;
		public string[] HidePins;
		public bool Hidden;
		public bool IsGUI;
		public bool HasMultiExecutes;
		public int NumExecutes;
		public string[] ExecutePathNames = new string[0];
		public bool IsForLoop;
		public bool IsForEachLoop;
		public bool IsWhileLoop;
		public bool IsSwitch;
		public bool IsBreak;
	}
}

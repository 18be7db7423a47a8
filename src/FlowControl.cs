/*
 * Declares the methods behind the flow-control nodes. Their attributes mark each one as a for,
 * for-each or while loop, or as a break. Each loop has two exec pins: the body pin comes first and
 * the completed pin second. The method bodies only fill in the first out values.
 */
namespace Nodus
{
	/// <summary>
	/// Marker methods for the loop and break nodes. Node runs these itself from their flags and pins;
	/// the bodies only give the out values.
	/// </summary>
	public static class FlowControl
	{
		[NFUNCTION(Category = "Flow Control", DisplayName = "For Loop", Summary = "Runs the body for each index from start to end, then the completed pin", IsForLoop = true, HasMultiExecutes = true, NumExecutes = 2, ExecutePathNames = new string[] { "Loop Body", "Completed" })]
		public static void ForLoop(int Start, int End, int Step, out int Index)
		{
			// Index starts at Start. The flow tests expect a loop from 1 to 3 with step 1 to
			// record 1, 2 and 3 before its completed pin runs.
			Index = Start;
		}

		[NFUNCTION(Category = "Flow Control", DisplayName = "For Each Loop", Summary = "Runs the body for each element of the array, then the completed pin", IsForEachLoop = true, HasMultiExecutes = true, NumExecutes = 2, ExecutePathNames = new string[] { "Loop Body", "Completed" })]
		public static void ForEachLoop(object[] Array, out object Element, out int Index)
		{
			Element = null;
			Index = 0;
		}

		[NFUNCTION(Category = "Flow Control", DisplayName = "While Loop", Summary = "Runs the body while the condition holds, then the completed pin", IsWhileLoop = true, HasMultiExecutes = true, NumExecutes = 2, ExecutePathNames = new string[] { "Loop Body", "Completed" })]
		public static bool WhileLoop(bool Condition)
		{
			// The while node's body pin runs while this stays true. In the flow tests, a constant
			// true loop ends only through a Break node.
			return Condition;
		}

		[NFUNCTION(Category = "Flow Control", DisplayName = "Break", Summary = "Stops the innermost running loop", IsBreak = true)]
		public static void Break()
		{
		}
	}
}

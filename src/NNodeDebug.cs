namespace Nodus
{
	/// <summary>
	/// Records that a node ran, and which node and exec pin called it (-1 and 0 for an event).
	/// </summary>
	public sealed class NNodeDebug
	{
		public string GraphGUID;
		public string SubGraphGUID;
		public int NodeIndex;
		public string Name;
		public int FromIndex;
		public int FromExeIndex;

		public NNodeDebug(string GraphGUID, string SubGraphGUID, int NodeIndex, string Name, int FromIndex, int FromExeIndex)
		{
			this.GraphGUID = GraphGUID;
			this.SubGraphGUID = SubGraphGUID;
			this.NodeIndex = NodeIndex;
			this.Name = Name;
			this.FromIndex = FromIndex;
			this.FromExeIndex = FromExeIndex;
		}
	}
}

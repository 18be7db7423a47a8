// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// The size of the screen in pixels, set by the host.
	/// </summary>
	public static class Screen
	{
		public static int width;
		public static int height;
	}
}

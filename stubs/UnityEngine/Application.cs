// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// The state of the running application, set by the host.
	/// </summary>
	public static class Application
	{
		public static bool isPlaying;
	}
}

// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// Frame timing, set by the host before each frame.
	/// </summary>
	public static class Time
	{
		public static float deltaTime;
	}
}

// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// A 2D point or direction.
	/// </summary>
	public struct Vector2
	{
		public float x;
		public float y;

		public static Vector2 zero
		{
			get { return new Vector2(); }
		}
	}
}

// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// A 2D physics shape.
	/// </summary>
	public class Collider2D : Component
	{
	}
}

// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// The data of a 2D physics contact.
	/// </summary>
	public class Collision2D
	{
	}
}

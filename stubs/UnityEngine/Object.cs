// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// The base of every engine object.
	/// </summary>
	public class Object
	{
	}
}

// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// The base of every script the engine calls.
	/// </summary>
	public class MonoBehaviour : Component
	{
	}
}

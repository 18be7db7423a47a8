/*
 * Declares callback types taking the other Unity collider, 3D or 2D.
 */
namespace Nodus
{
	public delegate void ColliderHandler(UnityEngine.Collider other);
	public delegate void ColliderHandler2D(UnityEngine.Collider2D other);
}

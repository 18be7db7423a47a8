/*
 * Declares callback types receiving Unity collision data, 3D or 2D.
 */
using UnityEngine;

namespace Nodus
{
	public delegate void CollisionHandler(Collision collision);

	public delegate void CollisionHandler2D(Collision2D collision);
}

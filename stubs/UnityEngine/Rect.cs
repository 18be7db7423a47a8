// Stands in for the Unity engine, which is the host and is not rebuilt here.
namespace UnityEngine
{
	/// <summary>
	/// A 2D rectangle by its corner and size.
	/// </summary>
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(Rect source)
		{
			x = source.x;
			y = source.y;
			width = source.width;
			height = source.height;
		}

		public Vector2 position
		{
			get { return new Vector2 { x = x, y = y }; }
			set
			{
				x = value.x;
				y = value.y;
			}
		}
	}
}

using System.Collections;
using UnityEngine;

namespace Telretor
{
    /// <summary>
    /// Pairs vertex positions with triangle indices, keeping the caller's arrays rather than
    /// copies.
    /// </summary>
    public class SprueMesh
    {
        public readonly int[] Triangles;

        public readonly Vector3[] Vertices;

        public SprueMesh(Vector3[] vertices, int[] triangles)
        {
            this.Triangles = triangles;
            this.Vertices = vertices;
        }
    }


	public class SprueItem
	{
		public float Height;

		public SprueItem(float height)
		{
			this.Height = height;
		}

		public class Sorter : IComparer
		{
			public Sorter()
			{
			}

			/// <summary>
			/// Orders by Height, tallest first: heights 3 and 1 return -1, so the item of height 3
			/// sorts ahead, and equal heights return 0.
			/// </summary>
			public int Compare(object a, object b)
			{
				SprueItem i1 = a as SprueItem;
				SprueItem i2 = b as SprueItem;
				if (i1.Height > i2.Height)
					return -1;
				else if (i1.Height == i2.Height)
					return 0;
				else
					return 1;
			}
		}
	}

}

using System;
using Microsoft.DirectX;

namespace MathLib
{
	/// <summary>
	/// The six planes of a view*projection matrix, each facing inwards.
	/// </summary>
	public class Frustrum
	{
		private Plane[] planes = new Plane[6];

		public Frustrum(Matrix m)
		{
			planes[0] = new Plane(m.M14+m.M11, m.M24+m.M21, m.M34+m.M31, m.M44+m.M41);	// left
			planes[1] = new Plane(m.M14-m.M11, m.M24-m.M21, m.M34-m.M31, m.M44-m.M41);	// right
			planes[2] = new Plane(m.M14+m.M12, m.M24+m.M22, m.M34+m.M32, m.M44+m.M42);	// bottom
			planes[3] = new Plane(m.M14-m.M12, m.M24-m.M22, m.M34-m.M32, m.M44-m.M42);	// top
			planes[4] = new Plane(m.M13, m.M23, m.M33, m.M43);							// near
			planes[5] = new Plane(m.M14-m.M13, m.M24-m.M23, m.M34-m.M33, m.M44-m.M43);	// far
		}

		/// <summary>
		/// 0 when the box is wholly outside, 1 when it is partly inside, 2 when it is wholly inside.
		/// </summary>
		public int BoxInFrustrum(Vector3 min, Vector3 max)
		{
			bool whollyInside = true;
			foreach(Plane p in planes)
			{
				int inside = 0;
				for(int c = 0; c < 8; c++)
				{
					float x = (c & 1) == 0 ? min.X : max.X;
					float y = (c & 2) == 0 ? min.Y : max.Y;
					float z = (c & 4) == 0 ? min.Z : max.Z;
					if(p.A*x + p.B*y + p.C*z + p.D >= 0)
						inside++;
				}
				if(inside == 0)
					return 0;
				if(inside < 8)
					whollyInside = false;
			}
			return whollyInside ? 2 : 1;
		}
	}
}

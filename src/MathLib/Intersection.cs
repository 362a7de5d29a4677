using System;
using Microsoft.DirectX;

namespace MathLib
{
	public class Intersection
	{
		/// <summary>
		/// Where origin + t*direction meets triangle abc, for t from 0 to nearest; a hit makes t the
		/// new nearest.
		/// </summary>
		public static bool RayTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c, ref float nearest)
		{
			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			Vector3 p = Vector3.Cross(direction, e2);
			float det = Vector3.Dot(e1, p);
			if(det == 0)
				return false;

			Vector3 s = origin - a;
			float u = Vector3.Dot(s, p)/det;
			if(u < 0 || u > 1)
				return false;

			Vector3 q = Vector3.Cross(s, e1);
			float v = Vector3.Dot(direction, q)/det;
			if(v < 0 || u+v > 1)
				return false;

			float t = Vector3.Dot(e2, q)/det;
			if(t < 0 || t > nearest)
				return false;

			nearest = t;
			return true;
		}
	}
}

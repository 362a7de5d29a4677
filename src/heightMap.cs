using System;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;
using ScreenLib;

namespace World
{
	/// <summary>
	/// Summary description for HeightMap.
	/// </summary>
	public partial class HeightMap
	{
		private int width = 0;
		public int Width
		{
			get{ return width;}
		}
		private int height = 0;
		public int Height
		{
			get{ return height;}
		}
		
		float[] heightMap = null;
		Vector3[] normalBuffer = null;
		
		/// <summary>
		/// A flat map: every height is zero and every normal points straight up.
		/// </summary>
		public HeightMap(int width, int height)
		{
			this.width = width;
			this.height = height;
			
			heightMap = new float[width*height];
			normalBuffer = new Vector3[width*height];
			for(int i = 0; i < normalBuffer.Length; i++)
				normalBuffer[i] = new Vector3(0,1,0);
		}
		
		/// <summary>
		/// The map's own arrays, not copies, so the quadtree's normals land where the queries read them.
		/// </summary>
		public float[] Heights
		{
			get{ return heightMap;}
		}
		public Vector3[] Normals
		{
			get{ return normalBuffer;}
		}
		
		/// <summary>
		/// Makes a deep copy of the source's heights and normals.
		/// </summary>
		public HeightMap(HeightMap h)
		{
			width = h.Width;
			height = h.Height;
			
			heightMap = new float[width*height];
			h.heightMap.CopyTo(heightMap,0);
			
			normalBuffer = new Vector3[width*height];
			h.normalBuffer.CopyTo(normalBuffer, 0);
		}
		
		/// <summary>
		/// The area must lie inside the source map; there are no bounds checks.
		/// </summary>
		public HeightMap(HeightMap h, Rectangle area)
		{
			width = area.Width;
			height = area.Height;
			
			heightMap = new float[width*height];
			normalBuffer = new Vector3[width*height];
			
			for(int y = 0; y < height; y++)
				for(int x = 0; x < width; x++)
				{
					heightMap[x+y*width] = h.GetHeight(area.X+x, area.Y+y);
					normalBuffer[x+y*width] = h.GetNormal(area.X+x, area.Y+y);
				}
		}
				
		/// <summary>
		/// Data is stored row by row, so (x, y) is at x + y*width; for width 64, (3,2) is index
		/// 131.
		/// </summary>
		public Vector3 GetNormal(int x, int y)
		{
			return normalBuffer[x+y*width];
		}
		public void SetNormal(int x, int y, Vector3 n)
		{
			normalBuffer[x+y*width] = n;
		}
		public float GetHeight(int x, int y)
		{
			return heightMap[x+y*width];
		}
		public void SetHeight(int x, int y, float value)
		{
			heightMap[x+y*width] = value;
		}
		
		/// <summary>
		/// Finds the normal at a world position by cutting the triangle there with a plane of
		/// normal +X, interpolating the normals along the two edges the plane crosses, then between
		/// those two edge points.
		/// </summary>
		public Vector3 GetSmoothedNormal(float wx, float wy, float spacing)
		{
			Vector3[] tri = GetTriangleAtPosition(wx,wy,spacing);
			
			Plane plane;
			
			Vector3 v2, v3, v1, n1, n2, n3;
			v2 = tri[0];
			v3 = tri[1];
			v1 = tri[2];
			// Each normal is stored in reverse order to its vertex, so n3 belongs to v2, n2 to v3
			// and n1 to v1.
			n3 = tri[3];
			n2 = tri[4];
			n1 = tri[5];
			
			Vector3 planeNormal = new Vector3(1,0,0);
			//get height at our spot, so we can get a point to plug into our planeNormal so we
			//can compute the plane
			//the spot is kept within the triangle's x range (v3 to v1), so the plane crosses two
			//of its edges even where wx/spacing rounds into the next cell or wx lies past the map
			Vector3 ret;
			float lx = Math.Max(v3.X, Math.Min(v1.X, wx));
			float newY = this.GetHeightAtPosition(lx, wy, spacing, out ret);
			Vector3 location = new Vector3(lx, newY, wy); 
			plane = Plane.FromPointNormal(location,planeNormal);
			
			//compute the signed distance of each triangle point to the plane, so we
			//can tell which edges the plane crosses
			float planeResult1 = plane.A * v2.X + plane.B * v2.Y + plane.C * v2.Z + plane.D;
			float planeResult2 = plane.A * v3.X + plane.B * v3.Y + plane.C * v3.Z + plane.D;
			float planeResult3 = plane.A * v1.X + plane.B * v1.Y + plane.C * v1.Z + plane.D;
			
			PhongShadedLine[] psl = new PhongShadedLine[2];
			psl.Initialize();
			
			int numLinesFound = 0;
			// A product <= 0 means the edge ends lie on opposite sides of the plane or one touches
			// it; the inequality test drops edges lying wholly in the plane.
			if(planeResult1 * planeResult2 <= 0.0f && planeResult1 != planeResult2)
			{
				//intersection with v2-v3
				psl[numLinesFound].PointA = v2;
				psl[numLinesFound].NormalA = n3;
				psl[numLinesFound].PointB = v3;
				psl[numLinesFound].NormalB = n2;
				numLinesFound++;
			}
			
			if(planeResult1 * planeResult3 <= 0.0f && planeResult1 != planeResult3)
			{
				//intersection with v2-v1
				psl[numLinesFound].PointA = v2;
				psl[numLinesFound].NormalA = n3;
				psl[numLinesFound].PointB = v1;
				psl[numLinesFound].NormalB = n1;
				numLinesFound++;
			}
			
			if(planeResult2 * planeResult3 <= 0.0f && numLinesFound < 2 && planeResult2 != planeResult3)
			{
				//we can use this one, only if no other was used already, but must be checked
				psl[numLinesFound].PointA = v3;
				psl[numLinesFound].NormalA = n2;
				psl[numLinesFound].PointB = v1;
				psl[numLinesFound].NormalB = n1;
				numLinesFound++;
			}
			
			if(numLinesFound == 1)
			{
				//cannot happen: the spot lies within the triangle's x range, so two edges are found
			}
			
			//now check all lines
			float intersectTest;
			// Both slots are filled, as two edges are always found.
			for(int i = 0; i < 2; i++)
			{
				psl[i].TestPoint = Plane.IntersectLine(plane, psl[i].PointA, psl[i].PointB);
				intersectTest = (psl[i].TestPoint - psl[i].PointA).Length() / (psl[i].PointB - psl[i].PointA).Length();
				psl[i].InterpolatedResult = Vector3.Lerp(psl[i].NormalA, psl[i].NormalB, intersectTest);
			}
			
			Vector3 t1 = location - psl[0].TestPoint;
			Vector3 t2 = psl[1].TestPoint - psl[0].TestPoint;
			
			// Fraction of the way from the first edge point to the second, used as the final lerp
			// weight. When the plane passes through a lone corner both edge points are that corner,
			// and so is the result.
			float distanceToB = t2.Length() > 0 ? t1.Length() / t2.Length() : 0;

			return Vector3.Lerp(psl[0].InterpolatedResult, psl[1].InterpolatedResult, distanceToB);
		}
		
		/// <summary>
		/// The three world-space corners of the grid triangle under (wx, wy), then their normals in the
		/// same order. Cells are split as the quadtree's index buffer splits them, and a position
		/// outside the quadtree's cells takes the nearest edge cell. As in the quadtree, a corner
		/// past the map has height 0 and normal (0, 1, 0).
		/// </summary>
		public Vector3[] GetTriangleAtPosition(float wx, float wy, float spacing)
		{
			float gx = wx/spacing;
			float gy = wy/spacing;
			int i = Math.Max(0, Math.Min(width-1, (int)Math.Floor(gx)));
			int j = Math.Max(0, Math.Min(height-1, (int)Math.Floor(gy)));
			
			int[] cx, cy;
			if((gx-i) + (gy-j) < 1.0f)
			{
				cx = new int[] { i, i, i+1 };
				cy = new int[] { j, j+1, j };
			}
			else
			{
				cx = new int[] { i+1, i, i+1 };
				cy = new int[] { j, j+1, j+1 };
			}
			
			Vector3[] tri = new Vector3[6];
			for(int k = 0; k < 3; k++)
			{
				bool inMap = cx[k] < width && cy[k] < height;
				tri[k] = new Vector3(cx[k]*spacing, inMap ? GetHeight(cx[k], cy[k]) : 0.0f, cy[k]*spacing);
				tri[k+3] = inMap ? GetNormal(cx[k], cy[k]) : new Vector3(0,1,0);
			}
			return tri;
		}
		
		/// <summary>
		/// The height of the grid triangle under (wx, wy), with its unit face normal, pointing up.
		/// </summary>
		public float GetHeightAtPosition(float wx, float wy, float spacing, out Vector3 normal)
		{
			Vector3[] tri = GetTriangleAtPosition(wx, wy, spacing);
			
			normal = Vector3.Cross(tri[1]-tri[0], tri[2]-tri[0]);
			normal.Normalize();
			
			return tri[0].Y - (normal.X*(wx-tri[0].X) + normal.Z*(wy-tri[0].Z))/normal.Y;
		}
		
		/// <summary>
		/// In grid coordinates: each height within radius of (x, y) goes up by amount*(1 - d^2/radius^2);
		/// a negative amount lowers.
		/// </summary>
		public void Raise(float x, float y, float amount, float radius)
		{
			for(int j = Math.Max(0, (int)Math.Ceiling(y-radius)); j <= Math.Min(height-1, (int)(y+radius)); j++)
				for(int i = Math.Max(0, (int)Math.Ceiling(x-radius)); i <= Math.Min(width-1, (int)(x+radius)); i++)
				{
					float dist = (i-x)*(i-x) + (j-y)*(j-y);
					if(dist < radius*radius)
						heightMap[i+j*width] += amount*(1.0f - dist/(radius*radius));
				}
		}
	}
	
	/// <summary>
	/// One triangle edge crossed by GetSmoothedNormal's cutting plane.
	/// </summary>
	public struct PhongShadedLine
	{
		public Vector3 PointA;
		public Vector3 NormalA;
		public Vector3 PointB;
		public Vector3 NormalB;
		public Vector3 TestPoint;
		public Vector3 InterpolatedResult;
	}
}

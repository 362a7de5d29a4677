/*
 * Exercises the terrain quad tree, the height map, and the world's height, normal and ray queries.
 * The fixture world places map points four world units apart (map point 10 lies at 40), and a
 * 64-point map splits into leaves of 16 cells. Each leaf holds a 17-by-17 vertex buffer whose
 * normals come from the world's 64-wide normal buffer. FloatNear lets float arrays be compared to
 * within 0.01.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ScreenLib;
using Xunit;

namespace World.Tests
{
	public class TerrainTests
	{
		[Fact]
		public void QuadTreeBuildsLeavesWithNormalsAndDrawsOnlyWhatIsInView()
		{
			HeightMap map = new HeightMap(64, 64);
			map.SetHeight(10, 10, 8);
			WorldManager wm = Fixture.World(map);
			// Two levels below the root already give a leaf, 64/4 = 16 cells wide.
			TNode leaf = wm.QuadTree.Root.NW.NW;

			Assert.Null(leaf.NW);
			Assert.Equal(16, leaf.Width);
			Assert.Equal(8.0f, wm.QuadTree.Root.max.Y);
			TerrainVertex[] v = (TerrainVertex[])leaf.VB.VB.Lock(0, LockFlags.None);
			// The row stride is 17 because each leaf row has 16 cells plus the shared edge vertex;
			// map point 10 lies at world 40.
			Assert.Equal(new float[] { 40, 8, 40 }, new float[] { v[10+10*17].X, v[10+10*17].Y, v[10+10*17].Z });
			// The vertex just left of the raised point sits on ground rising toward +X, so its
			// normal leans toward -X.
			Assert.True(v[9+10*17].NX < 0);
			Assert.Equal(wm.normalBuffer[9+10*64].X, v[9+10*17].NX);

			Fixture.Look(wm.ScreenRef, new Vector3(128, 600, 0), new Vector3(128, 0, 200));
			wm.QuadTree.DrawTree();
			// The high camera sees all 16 leaves, each drawing 16*16*2 = 512 triangles.
			Assert.Equal(16*512, wm.ScreenRef.device.PrimitivesDrawn);
			Fixture.Look(wm.ScreenRef, new Vector3(20, 5, 20), new Vector3(0, 5, 0));
			wm.QuadTree.DrawTree();
			// The counter keeps counting, and the low camera near the corner adds just one leaf.
			Assert.Equal(17*512, wm.ScreenRef.device.PrimitivesDrawn);
		}

		[Fact]
		public void IntersectFindsTheNearestTerrainPointAndFollowsARefresh()
		{
			HeightMap map = new HeightMap(64, 64);
			WorldManager wm = Fixture.World(map);
			Vector3 hit;

			// The direction's length sets the reach: -100 from height 50 reaches the ground, while
			// -40 stops at 10 and misses.
			Assert.True(wm.QuadTree.Intersect(new Vector3(101, 50, 99), new Vector3(0, -100, 0), out hit));
			Assert.Equal(0.0f, hit.Y, 3);
			Assert.False(wm.QuadTree.Intersect(new Vector3(101, 50, 99), new Vector3(0, -40, 0), out hit));

			// Raise at map (25, 25) by 10 with radius 4 peaks at world (100, 100), and Refresh
			// brings the tree's bounds up to it.
			map.Raise(25, 25, 10, 4);
			wm.QuadTree.Refresh();

			Assert.Equal(10.0f, wm.QuadTree.Root.max.Y, 3);
			Assert.True(wm.QuadTree.Intersect(new Vector3(100, 50, 100), new Vector3(0, -100, 0), out hit));
			Assert.Equal(10.0f, hit.Y, 3);
			Assert.True(wm.QuadTree.Intersect(new Vector3(60, 5, 100), new Vector3(100, 0, 0), out hit));
			// Height 5 is half the peak, which falls at about 2.8 map units, or 11.3 world units,
			// from the centre, so the level ray hits near X 88.7.
			Assert.InRange(hit.X, 88, 92);
		}

		[Fact]
		public void HeightMapCopiesAndReadsHeightsOnTheIndexBuffersTriangles()
		{
			HeightMap h = new HeightMap(8, 8);
			h.SetHeight(1, 1, 4);
			HeightMap copy = new HeightMap(h);
			copy.SetHeight(1, 1, 0);
			// The part starts at map (1, 1), so its (0, 0) carries the height of 4.
			HeightMap part = new HeightMap(h, new Rectangle(1, 1, 3, 3));
			Vector3 n;

			Assert.Equal(new float[] { 4, 0, 4 }, new float[] { h.GetHeight(1, 1), copy.GetHeight(1, 1), part.GetHeight(0, 0) });
			Assert.Equal(new Vector3(0, 1, 0), part.GetNormal(2, 2));
			// With spacing 2, position (0.5, 0.5) is map (0.25, 0.25), on flat triangles, so the
			// height is 0 and the normal points straight up.
			Assert.Equal(0.0f, h.GetHeightAtPosition(0.5f, 0.5f, 2, out n));
			Assert.Equal(1.0f, n.Y);
			// Cells split along the diagonal from map (1, 0) to (0, 1); at map (0.75, 0.75) the
			// height is 4*(0.75+0.75-1) = 2, and a rise of 2 per world unit both ways gives (-2,
			// 1, -2)/3.
			Assert.Equal(2.0f, h.GetHeightAtPosition(1.5f, 1.5f, 2, out n), 4);
			Assert.Equal(new float[] { -2/3f, 1/3f, -2/3f }, new float[] { n.X, n.Y, n.Z }, new FloatNear());
		}

		[Fact]
		public void SmoothedNormalBlendsTheCornerNormalsAndRaiseFallsOff()
		{
			HeightMap h = new HeightMap(8, 8);
			for(int y = 0; y < 8; y++)
				for(int x = 1; x < 8; x++)
					h.SetNormal(x, y, new Vector3(1, 0, 0));

			// World X 1 is map 0.5, halfway between the upright normal in column 0 and (1, 0, 0),
			// and the blend (0.5, 0.5, 0) is not renormalised.
			Vector3 half = h.GetSmoothedNormal(1, 0.6f, 2);
			Assert.Equal(new float[] { 0.5f, 0.5f, 0 }, new float[] { half.X, half.Y, half.Z }, new FloatNear());
			Assert.Equal(new Vector3(1, 0, 0), h.GetSmoothedNormal(4, 14, 2));
			// 3.3/1.1 rounds up to 3 though 3.3 lies below cell 3's first point, 3*1.1
			Assert.Equal(new Vector3(1, 0, 0), h.GetSmoothedNormal(3.3f, 1, 1.1f));

			h.Raise(4, 4, 3, 3);
			// Falloff is 1 - d²/r²: 3 at the centre, 3*(1 - 4/9) at distance 2, and 0 at the
			// radius.
			Assert.Equal(new float[] { 3, 3*(1 - 4/9f), 0 }, new float[] { h.GetHeight(4, 4), h.GetHeight(6, 4), h.GetHeight(7, 4) }, new FloatNear());
			// Lowering by the same amount brings the height back to 0.
			h.Raise(4, 4, -3, 3);
			Assert.Equal(0.0f, h.GetHeight(6, 4), 4);
		}

		[Fact]
		public void WorldAnswersHeightNormalAndScreenPointQueriesWithItsOwnSpacing()
		{
			HeightMap map = new HeightMap(64, 64);
			for(int y = 0; y < 64; y++)
				for(int x = 0; x < 64; x++)
					map.SetHeight(x, y, x*x/16.0f);
			WorldManager wm = Fixture.World(map);
			Vector3 n, hit;

			// World X 102 is map 25.5, halfway between 25²/16 = 39.0625 and 26²/16 = 42.25, which
			// gives 40.65625.
			Assert.Equal(40.65625f, wm.GetTerrainHeight(102, 37, out n), 3);
			// The world passes its own spacing of 4 to the map whatever its third argument is, as
			// the next line confirms.
			Assert.Equal(map.GetSmoothedNormal(102, 37, 4), wm.GetSmoothedNormal(102, 37, 200));
			Assert.NotEqual(map.GetSmoothedNormal(102, 37, 200), wm.GetSmoothedNormal(102, 37, 200));

			Fixture.Look(wm.ScreenRef, new Vector3(102, 120, 0), new Vector3(102, 40.65625f, 37));
			Assert.True(wm.IntersectTerrain(320, 240, 3000, out hit));
			Assert.Equal(new float[] { 102, 40.65625f, 37 }, new float[] { hit.X, hit.Y, hit.Z }, new FloatNear());
			// The target lies about 87 units from the camera, beyond a reach of 50 but within
			// 3000.
			Assert.False(wm.IntersectTerrain(320, 240, 50, out hit));
		}
	}

	class FloatNear : System.Collections.Generic.IEqualityComparer<float>
	{
		public bool Equals(float a, float b) { return Math.Abs(a - b) < 0.01f; }
		/// <summary>
		/// A constant hash keeps values that compare as near from being split by hash.
		/// </summary>
		public int GetHashCode(float f) { return 0; }
	}
}

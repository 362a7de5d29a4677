/*
 * Splits the terrain heightmap into a quadtree of rectangles, and draws and picks through it. Each
 * leaf owns a vertex buffer and an ODE triangle mesh. QuadTree builds one index buffer shared by
 * all leaves, then the root TNode recurses through BuildTree. Each node stores inclusive heightmap
 * index bounds X1..X2, Y1..Y2 and a world-space box min/max computed bottom-up. DrawTree skips
 * subtrees whose box is outside the frustum, and NearestHit prunes with a slab test against that
 * box. Refresh rewrites leaf vertices from WorldManager.HeightMap and then recomputes the boxes.
 * The shared indices fit every leaf because leaves all fill their vertices in the same row-major
 * order.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ScreenLib;
using Ode;
using Vector3 = Microsoft.DirectX.Vector3;

namespace World
{
	public partial class TNode
	{
		public TNode parentRef = null;
		/// <summary>
		/// Either all four are set (inner node) or all four are null (leaf); the code tests NW ==
		/// null to find leaves.
		/// </summary>
		public TNode NE = null,NW = null,SE = null,SW = null;
		public ScreenVertexBuffer VB;
		/// <summary>
		/// World-space box: X and Z are the index bounds times Spacing, Y is the lowest and highest
		/// height inside.
		/// </summary>
		public Vector3 min,max;
		public int X1,Y1,X2,Y2; // indexes in terrain heightmap
		private TriMeshGeom triMesh = null;
		protected WorldManager refTM = null;
		private ScreenManager refScreen = null;
		public int Width{ get{ return X2-X1;}}
		public int Height{ get{ return Y2-Y1;}}

		public TNode (WorldManager TM, ScreenManager screen)
		{
			refTM = TM;
			refScreen = screen;
		}
		/// <summary>
		/// A node of NodeIndexWidth cells or fewer is a leaf with its own buffers; a larger one splits
		/// at its midpoints.
		/// </summary>
		public void BuildTree(int level, WorldManager tm, TNode parent, int x1, int y1, int x2, int y2)
		{
			parentRef = parent;
			X1 = x1; Y1 = y1; X2 = x2; Y2 = y2;
			// Example: a 256-cell-wide map with NodeIndexWidth 32 splits to 128, 64, then leaves
			// of 32 cells at level 3.
			if(Width <= tm.NodeIndexWidth && Height <= tm.NodeIndexHeight)
				InitDeviceObjects();
			else
			{
				// Children meet on the midpoint column and row, so neighbouring leaves share that
				// line of vertices and leave no gap.
				int mx = (x1+x2)/2, my = (y1+y2)/2;
				NW = new TNode(tm, refScreen);
				NE = new TNode(tm, refScreen);
				SW = new TNode(tm, refScreen);
				SE = new TNode(tm, refScreen);
				NW.BuildTree(level+1, tm, this, x1, y1, mx, my);
				NE.BuildTree(level+1, tm, this, mx, y1, x2, my);
				SW.BuildTree(level+1, tm, this, x1, my, mx, y2);
				SE.BuildTree(level+1, tm, this, mx, my, x2, y2);
			}
			// Runs after the children are built, since an inner node's box is taken from theirs.
			UpdateBounds();
		}
		/// <summary>
		/// Carries height edits to every leaf's vertices and normals, and the boxes follow.
		/// </summary>
		public void Refresh()
		{
			if(NW == null)
				RefreshDeviceObjects();
			else
			{
				NW.Refresh();
				NE.Refresh();
				SW.Refresh();
				SE.Refresh();
			}
			// As in BuildTree, this runs after the children so parents see their updated boxes.
			UpdateBounds();
		}
		private float VertexHeight(int i, int j)
		{
			// The root spans 0..Width inclusive, so the last vertex column and row fall past the
			// heightmap and read 0.
			if(i<refTM.Width && j<refTM.Height)
				return refTM.HeightMap[i+j*refTM.Width];
			return 0.0f;
		}
		private void UpdateBounds()
		{
			// Start at the extremes so the first height sets both.
			float low = float.MaxValue, high = float.MinValue;
			if(NW == null)
			{
				// Loops are inclusive because a leaf covering N cells has N+1 vertices per side.
				for(int j=Y1;j<=Y2;j++)
					for(int i=X1;i<=X2;i++)
					{
						low = Math.Min(low, VertexHeight(i,j));
						high = Math.Max(high, VertexHeight(i,j));
					}
			}
			else
				foreach(TNode n in new TNode[] { NW, NE, SW, SE })
				{
					low = Math.Min(low, n.min.Y);
					high = Math.Max(high, n.max.Y);
				}
			min = new Vector3(X1*refTM.Spacing, low, Y1*refTM.Spacing);
			max = new Vector3(X2*refTM.Spacing, high, Y2*refTM.Spacing);
		}
		/// <summary>
		/// The nearest point where the segment from origin to origin+direction meets the node's
		/// triangles.
		/// </summary>
		public bool Intersect(Vector3 origin, Vector3 direction, out Vector3 hitLocation)
		{
			// Hits are measured as a fraction t of direction. Starting at 1 limits the search to
			// the segment, and with no hit hitLocation is origin + direction.
			float nearest = 1.0f;
			bool found = NearestHit(origin, direction, ref nearest);
			hitLocation = origin + direction*nearest;
			return found;
		}
		private bool NearestHit(Vector3 origin, Vector3 direction, ref float nearest)
		{
			// The far limit is the current nearest, so once nearest has dropped, boxes wholly
			// beyond that hit are skipped.
			float t0 = 0, t1 = nearest;
			if(!Slab(origin.X, direction.X, min.X, max.X, ref t0, ref t1) ||
				!Slab(origin.Y, direction.Y, min.Y, max.Y, ref t0, ref t1) ||
				!Slab(origin.Z, direction.Z, min.Z, max.Z, ref t0, ref t1))
				return false;

			bool found = false;
			if(NW == null)
			{
				float s = refTM.Spacing;
				for(int j=Y1;j<Y2;j++)
					for(int i=X1;i<X2;i++)
					{
						// the two triangles of the cell, as the shared index buffer has them
						Vector3 a = new Vector3(i*s, VertexHeight(i,j), j*s);
						Vector3 b = new Vector3(i*s, VertexHeight(i,j+1), (j+1)*s);
						Vector3 c = new Vector3((i+1)*s, VertexHeight(i+1,j), j*s);
						Vector3 d = new Vector3((i+1)*s, VertexHeight(i+1,j+1), (j+1)*s);
						// nearest goes by reference, so a closer hit found here also narrows the
						// tests in later cells and sibling nodes.
						found |= MathLib.Intersection.RayTriangle(origin, direction, a, b, c, ref nearest);
						found |= MathLib.Intersection.RayTriangle(origin, direction, c, b, d, ref nearest);
					}
			}
			else
				foreach(TNode n in new TNode[] { NW, NE, SW, SE })
					found |= n.NearestHit(origin, direction, ref nearest);
			return found;
		}
		/// <summary>
		/// Narrows [t0, t1] to where the segment lies between lo and hi on one axis.
		/// </summary>
		private static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
		{
			// A direction with no component on this axis never crosses the slab, so only the start
			// point's position decides.
			if(d == 0)
				return o >= lo && o <= hi;
			// Example: o=0, d=10, lo=2, hi=5 give ta=0.2, tb=0.5. With t0=0, t1=1 the range
			// narrows to [0.2, 0.5] and the test passes.
			float ta = (lo-o)/d, tb = (hi-o)/d;
			t0 = Math.Max(t0, Math.Min(ta, tb));
			t1 = Math.Min(t1, Math.Max(ta, tb));
			return t0 <= t1;
		}
		/// <summary>
		/// Builds the collision mesh, then the vertex buffer, then fills it; it returns true either
		/// way.
		/// </summary>
		private bool InitDeviceObjects()
		{
			CreateGeom();
			VB = new ScreenVertexBuffer(typeof(World.TerrainVertex), refTM.NodeWidth*refTM.NodeHeight, refScreen, 0,TerrainVertex.Format,Pool.Managed);
			RefreshDeviceObjects();
			return true;
		}
		public void RefreshDeviceObjects()
		{
			// Vertices go in row-major order starting at (X1, Y1), the order the shared index
			// buffer expects.
			TerrainVertex[] vBuffer = (TerrainVertex[])VB.VB.Lock(0,LockFlags.None);
			int index = 0;
			for(int j=Y1;j<=Y2;j++)
			{
				for(int i =X1;i<=X2;i++)
				{
					vBuffer[index].X = i*refTM.Spacing;
					if(i<refTM.Width && j<refTM.Height)
						vBuffer[index].Y = refTM.HeightMap[i+j*refTM.Width];
					else
						vBuffer[index].Y =0.0f;
					vBuffer[index].Z = j*refTM.Spacing;
					// texture uv's
					vBuffer[index].Tu = i*(0.15f)*refTM.TextureScale;
					vBuffer[index].Tv = j*(0.15f)*refTM.TextureScale;
					// Tu/Tv and Tu3/Tv3 tile at 0.15 and 2.75 per cell times TextureScale, while
					// Tu2/Tv2 run 0..1 over the whole map.
					vBuffer[index].Tu3 = i*(2.75f)*refTM.TextureScale;
					vBuffer[index].Tv3 = j*(2.75f)*refTM.TextureScale;

					vBuffer[index].Tu2 = (float)i/refTM.Width;
					vBuffer[index].Tv2 = (float)j/refTM.Height;

					// Vertices on the map's last row or column keep this straight-up normal.
					vBuffer[index].NX = 0;
					vBuffer[index].NY = 1;
					vBuffer[index].NZ = 0;

					// The normal is the cross product of the +Z edge and the +X edge to the
					// neighbouring heights. On flat ground, (0,0,s)×(s,0,0) = (0, s², 0), which
					// normalises to straight up.
					if(i<refTM.Width-1 && j<refTM.Height-1)
					{
						Vector3 v1 = new Vector3(refTM.Spacing,refTM.HeightMap[(i+1)+j*refTM.Width]-refTM.HeightMap[i+j*refTM.Width],0);
						Vector3 v2 = new Vector3(0,refTM.HeightMap[i+(j+1)*refTM.Width]-refTM.HeightMap[i+j*refTM.Width],refTM.Spacing);
						Vector3 r = Vector3.Cross(v2,v1);
						r.Normalize();
						// Also stores the normal in the WorldManager's normalBuffer, indexed like
						// the heightmap.
						refTM.normalBuffer[i+j*refTM.Width]=r;
						vBuffer[index].NX = r.X;
						vBuffer[index].NY = r.Y;
						vBuffer[index].NZ = r.Z;
					}
					index++;
				}
			}
			VB.VB.Unlock();
		}
		public void CreateGeom()
		{
			// Builds the ODE collision mesh for this leaf from the same heights, positions and
			// triangle layout as the render buffer.
			int width = refTM.Width, height = refTM.Height;
			int nWidth = refTM.NodeWidth,nHeight = refTM.NodeHeight;
			float scale = refTM.Spacing;
			Ode.Vector3[] vList = new Ode.Vector3[nWidth*nHeight];
			int index1 = 0;
			int global_i,global_j,local_i,local_j;

			for(global_j = Y1;global_j<=Y2;global_j++)
			{
				// loop thru all columns of the node
				for(global_i = X1;global_i<=X2;global_i++)
				{
					// set local indexes into terrain and node
					local_i = global_i-X1;
					local_j = global_j-Y1;
					if(global_i<width && global_j<height)
						vList[index1].Y = refTM.HeightMap[global_i+global_j*width];
					else
						vList[index1].Y=0;
					vList[index1].X = global_i*scale;
					vList[index1].Z = global_j*scale;
					index1++;
				}
			}
			int nodeIndexWidth = refTM.NodeIndexWidth;
			int nodeIndexHeight = refTM.NodeIndexHeight;
			// Indices are 16-bit, unlike the shared render index buffer.
			short[] tList = new short[nodeIndexWidth*nodeIndexHeight*6];
			int index2 = 0;
			int i,j;
			
			for(j = 0;j<nodeIndexHeight;j++)
			{
				for(i =0;i<nodeIndexWidth;i++)
				{
					// Each cell gives two triangles, (i,j),(i,j+1),(i+1,j) and
					// (i+1,j),(i,j+1),(i+1,j+1), as indices into the node's row-major vertex list.
					tList[index2] = (short)(i+  j*nWidth);
					tList[index2+1] = (short)(i+(j+1)*nWidth);
					tList[index2+2] = (short)(i+1+j*nWidth);
					tList[index2+3] = (short)(i+1+j*nWidth);
					tList[index2+4] = (short)(i+(j+1)*nWidth);
					tList[index2+5] = (short)(i+1+(j+1)*nWidth);
					index2+=6;
				}
			}
			Ode.TriMeshData triData= new Ode.TriMeshData();
			triData.Build(vList,tList);
			// Places the mesh in the dynamics solver's WorldSpace.
			triMesh = new TriMeshGeom(refTM.DynamicsSolver.WorldSpace,triData);
		}
		public void DrawTree(QuadTree qt)
		{
			// A zero result skips this node and its whole subtree.
			if(refScreen.frustrum.BoxInFrustrum(min,max) != 0)
			{
				if(NW == null)
				{
					refScreen.LoadIdentity();
					refScreen.device.Indices = qt.SharedIB.IB;
					refScreen.device.VertexFormat = TerrainVertex.Format;

					// The primitive count is two triangles per cell; for example, 32 × 32 cells
					// draw 2048 triangles.
					refScreen.device.SetStreamSource(0, VB.VB, 0);
					// SHARED INDEX BUFFER TO SAVE MEMORY BUT NOT CACHE INCOHERENCE
					refScreen.DrawIndexedPrimitives(PrimitiveType.TriangleList,0,0,refTM.NodeWidth*refTM.NodeHeight,0,refTM.NodeIndexWidth*refTM.NodeIndexHeight*2);


				}
				else
				{
					NW.DrawTree(qt);
					NE.DrawTree(qt);
					SW.DrawTree(qt);
					SE.DrawTree(qt);
				}
			}
		}

	}
	
	public class QuadTree
	{
		public TNode Root = null;
		public ScreenIndexBuffer SharedIB =  null;
		/// <summary>
		/// The index buffer is made before the tree is built, so it exists before any DrawTree
		/// call.
		/// </summary>
		public QuadTree(ScreenManager SM, WorldManager TM)
		{
			Root = new TNode(TM,SM);
			CreateIndexBuffer(SM,TM);
			Root.BuildTree(0,TM,null,0,0,TM.Width,TM.Height);
		}
		private void CreateIndexBuffer(ScreenManager screen, WorldManager TM)
		{
			int width = TM.NodeWidth;
			int height = TM.NodeHeight;
			int nodeIndexWidth = TM.NodeIndexWidth;
			int nodeIndexHeight = TM.NodeIndexHeight;
			// Same cell-to-triangle layout as CreateGeom, laid over a NodeWidth-wide vertex grid.
			int[] indexBuffer = new int[nodeIndexWidth*nodeIndexHeight*6];
			int index2 = 0;
			int i,j;
			
			for(j = 0;j<nodeIndexHeight;j++)
			{
				for(i =0;i<nodeIndexWidth;i++)
				{
					indexBuffer[index2] = (i+  j*width);
					indexBuffer[index2+1] = (i+(j+1)*width);
					indexBuffer[index2+2] = (i+1+j*width);
					indexBuffer[index2+3] = (i+1+j*width);
					indexBuffer[index2+4] = (i+(j+1)*width);
					indexBuffer[index2+5] = (i+1+(j+1)*width);
					index2+=6;
				}
			}
			SharedIB = new ScreenIndexBuffer(screen,nodeIndexWidth*nodeIndexHeight*6,true);
			SharedIB.Fill(indexBuffer);
		}
		/// <summary>
		/// Returns the nearest terrain hit along the segment origin..origin+direction.
		/// </summary>
		public bool Intersect(Vector3 origin, Vector3 direction, out Vector3 hitLocation)
		{
			return Root.Intersect(origin,direction,out hitLocation);
		}
		public void Refresh()
		{
			Root.Refresh();
		}
		public void DrawTree()
		{
			Root.DrawTree(this);
		}
	}
}

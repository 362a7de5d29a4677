using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ScreenLib;
using World.Dynamics;

namespace World
{
	/// <summary>
	/// The hub every part reads the world through: one height map, the dynamics solver, the sea,
	/// the scene and the terrain quadtree.
	/// </summary>
	public class WorldManager
	{
		private ScreenManager screenRef;
		private HeightMap map;
		private float spacing;
		private Solver solver;
		private Ocean ocean;
		private SceneManager scene;
		private QuadTree quadTree;

		public float TextureScale = 1.0f;
		// leaves are 16 cells, 17 vertices, a side
		public readonly int NodeIndexWidth = 16, NodeIndexHeight = 16;
		public readonly int NodeWidth = 17, NodeHeight = 17;

		/// <summary>
		/// The solver comes before the quadtree, whose leaves put their trimesh into its space.
		/// </summary>
		public WorldManager(ScreenManager screen, HeightMap h, float spacing)
		{
			screenRef = screen;
			map = h;
			this.spacing = spacing;
			solver = new Solver();
			ocean = new Ocean(screen, 0, this);
			scene = new SceneManager(this);
			quadTree = new QuadTree(screen, this);
		}

		public ScreenManager ScreenRef { get{ return screenRef;} }
		public SceneManager Scene { get{ return scene;} }
		public QuadTree QuadTree { get{ return quadTree;} }
		public Ocean Ocean { get{ return ocean;} }
		public Solver DynamicsSolver { get{ return solver;} }
		public int Width { get{ return map.Width;} }
		public int Height { get{ return map.Height;} }
		public float Spacing { get{ return spacing;} }
		public float[] HeightMap { get{ return map.Heights;} }
		public Vector3[] normalBuffer { get{ return map.Normals;} }
		public float WaterHeight { get{ return ocean.SeaLevel;} }

		public float GetTerrainHeight(float x, float z, out Vector3 normal)
		{
			return map.GetHeightAtPosition(x, z, spacing, out normal);
		}

		/// <summary>
		/// The callers' radius is not the spacing; the world uses its own.
		/// </summary>
		public Vector3 GetSmoothedNormal(float x, float z, float radius)
		{
			return map.GetSmoothedNormal(x, z, spacing);
		}

		/// <summary>
		/// Casts a ray of the given length from the screen point into the scene and finds where it
		/// meets the terrain.
		/// </summary>
		public bool IntersectTerrain(float screenX, float screenY, float length, out Vector3 hit)
		{
			Device device = screenRef.device;
			Vector3 near = Vector3.Unproject(new Vector3(screenX, screenY, 0), device.Viewport, device.Transform.Projection, device.Transform.View, Matrix.Identity);
			Vector3 far = Vector3.Unproject(new Vector3(screenX, screenY, 1), device.Viewport, device.Transform.Projection, device.Transform.View, Matrix.Identity);
			Vector3 direction = far - near;
			direction.Normalize();
			return quadTree.Intersect(near, direction*length, out hit);
		}
	}
}

using System;
using System.IO;
using Microsoft.DirectX;
using ScreenLib;
using World;

namespace Example
{
	/// <summary>
	/// What an editor does with the World library, one step a line: a screen, a terrain with a
	/// hill, entities from a MOB file and a scatter, a save and load, a texture layer, a falling
	/// box and one drawn frame. Run from this folder: the paths are relative to it.
	/// </summary>
	class Program
	{
		static void Main()
		{
			// 1. the screen: a device, its texture, mesh and imposter managers
			ScreenManager screen = new ScreenManager(640, 480);
			Console.WriteLine("1 screen: {0}x{1}", screen.device.Viewport.Width, screen.device.Viewport.Height);

			// 2. a 64x64 map with a bump 40 high in the middle, 4 units a cell
			HeightMap map = new HeightMap(64, 64);
			for(int y = 0; y < 64; y++)
				for(int x = 0; x < 64; x++)
					map.SetHeight(x, y, 40.0f*(float)Math.Exp(-((x-32)*(x-32)+(y-32)*(y-32))/288.0));
			WorldManager wm = new WorldManager(screen, map, 4.0f);
			Vector3 normal;
			Console.WriteLine("2 world: {0}x{1} cells of {2}, height {3:0.0} at the middle, {4:0.0} at a corner",
				wm.Width, wm.Height, wm.Spacing, wm.GetTerrainHeight(128, 128, out normal), wm.GetTerrainHeight(8, 8, out normal));

			// 3. entity types, then the entities of a MOB file (which registers its own types)
			EntityTypeList types = new EntityTypeList();
			EntityType tree = types.AddType(@"data\tree.ini");
			types.ImportMOB(@"data\example.mob", wm, screen);
			EntityType rock = types.GetEntityType(@"data\rock.ini");
			Console.Write("3 types: {0} ({1} is {2}, {3} is {4}); MOB entities: {5}:", types.typeList.Count,
				tree.Name, tree.Type, rock.Name, rock.Type, wm.Scene.EntList.Count);
			foreach(Entity e in wm.Scene.EntList)
				Console.Write(" {0} ({1}) at ({2:0},{3:0})", e.Type.Name, e.GetType().Name, e.Location.X, e.Location.Z);
			Console.WriteLine();

			// 4. scatter trees where the ground is flat enough, then stand everything on the ground
			wm.Scene.Scatter(tree, 50);
			wm.Scene.ApplyGravity(0);
			Entity last = (Entity)wm.Scene.EntList[wm.Scene.EntList.Count-1];
			Console.WriteLine("4 scatter: {0} entities; the last at y {1:0.00}, the terrain there {2:0.00}",
				wm.Scene.EntList.Count, last.Location.Y, wm.GetTerrainHeight(last.Location.X, last.Location.Z, out normal));

			// 5. save the entities, clear the scene and load them back
			string file = Path.GetTempFileName();
			int saved = wm.Scene.EntList.Count;
			wm.Scene.SaveObjects(file);
			wm.Scene.EntList.Clear();
			wm.Scene.LoadObjects(file, types);
			File.Delete(file);
			Console.WriteLine("5 save/load: {0} saved, {1} loaded", saved, wm.Scene.EntList.Count);

			// 6. a rock layer on the slopes
			TextureLayer layer = new TextureLayer(screen, wm, "rock", 64, 64,
				screen.TM.ReserveSpace(@"..\base\art\land\water.bmp"), TexGen.Slope, false, null, 0);
			int masked = 0;
			foreach(System.Drawing.Color c in layer.AlphaMap)
				if(c.A > 0)
					masked++;
			Console.WriteLine("6 layer '{0}': {1} of {2} mask pixels have alpha > 0", layer.Name, masked, layer.AlphaMap.Length);

			// 7. a box dropped onto the hill
			World.Dynamics.Box box = new World.Dynamics.Box(wm.DynamicsSolver, 2, 2, 2, screen);
			box.SetLocation(128, 60, 128);
			for(int i = 0; i < 300; i++)
				wm.DynamicsSolver.Step(1/60f);
			Console.WriteLine("7 dynamics: a box dropped from y 60 onto the hill (top {0:0.0}), stepped 300 times", wm.GetTerrainHeight(128, 128, out normal));

			// 8. one frame
			Camera3D cam = new Camera3D();
			cam.Position = new Vector3(128, 120, -100);
			cam.Target = new Vector3(128, 0, 128);
			cam.SetView(screen);
			new Atmosphere(screen).DrawSky(cam);
			Console.WriteLine("8 frame: sky {0} primitives", screen.device.PrimitivesDrawn);
			wm.QuadTree.DrawTree();
			Console.WriteLine("  terrain: {0}", screen.device.PrimitivesDrawn);
			wm.Scene.DrawEnts(cam);
			Console.WriteLine("  entities: {0}", screen.device.PrimitivesDrawn);
			wm.Ocean.Update(new HPTimer());
			wm.Ocean.DrawWater();
			Console.WriteLine("  water: {0}", screen.device.PrimitivesDrawn);
			box.Draw(screen);
			Console.WriteLine("  box: {0}", screen.device.PrimitivesDrawn);
		}
	}
}

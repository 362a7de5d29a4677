/*
 * Exercises the scene that holds a world's entities: adding them by type, selecting them through a
 * view frustum, and moving, rotating, raising and deleting that selection. It also covers
 * scattering entities and dropping them onto terrain, ray hits against their meshes, saving and
 * loading, and drawing. xUnit builds a new instance for each test, so the type list and the flat
 * world made by the field initialisers are never shared between tests. Entity types are fetched
 * from ini paths through the one list, and the save test's Assert.Same shows that a path yields
 * the same type object each time.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.DirectX;
using MathLib;
using ScreenLib;
using Xunit;

namespace World.Tests
{
	public class SceneTests
	{
		EntityTypeList types = new EntityTypeList();
		WorldManager wm = Fixture.FlatWorld();

		EntityType Tree { get { return types.GetEntityType(Fixture.TypePath("small_tree.ini")); } }
		EntityType Rock { get { return types.GetEntityType(Fixture.TypePath("rock.ini")); } }
		EntityType Marker { get { return types.GetEntityType(Fixture.TypePath("marker.ini")); } }

		/// <summary>
		/// Places an entity of type t on the ground plane (Y 0) with no rotation and returns it as
		/// the last list entry, which relies on AddEnt appending at the end.
		/// </summary>
		Entity Add(EntityType t, float x, float z)
		{
			wm.Scene.AddEnt(t, new Vector3(x, 0, z), new Vector3(0, 0, 0));
			return (Entity)wm.Scene.EntList[wm.Scene.EntList.Count-1];
		}

		[Fact]
		public void AddEntMakesTheKindOfItsTypeWithTheTypesMesh()
		{
			// This overload takes no rotation, yet the tree is expected to come out with a yaw
			// somewhere between 0 and 2π.
			wm.Scene.AddEnt(Tree, new Vector3(10, 0, 10));
			Entity rock = Add(Rock, 20, 20);
			// With nodes of 8 and 2 plants per node, MaxPlants is expected to be 8*8*2 = 128.
			wm.Scene.PlantNodeSize = 8;
			wm.Scene.PlantsPerNode = 2;

			Entity tree = Assert.IsType<Vegetation>(wm.Scene.EntList[0]);
			Assert.InRange(tree.Rotation.Y, 0, 2*Math.PI);
			Assert.IsType<StaticObject>(rock);
			Assert.Equal(2.0f, rock.EntMesh.Box.max.Y);
			// The marker type is expected to carry no mesh, which later tests use as an entity
			// that is never hit or drawn.
			Assert.Null(Add(Marker, 30, 30).EntMesh);
			Assert.Equal(8*8*2, wm.Scene.MaxPlants);
		}

		[Fact]
		public void SelectEntTakesWhatLiesInTheFrustumAndMovesItAsAGroup()
		{
			Entity a = Add(Rock, 100, 128);
			Entity b = Add(Rock, 156, 128);
			Entity behind = Add(Rock, 128, -100);
			// Camera at (128, 50, 0) looking toward (128, 0, 128) with a 45° field of view: rocks
			// a and b at z 128 lie ahead, while the rock at z -100 lies behind the camera.
			Frustrum f = new Frustrum(Matrix.LookAtLH(new Vector3(128, 50, 0), new Vector3(128, 0, 128), new Vector3(0, 1, 0))
				* Matrix.PerspectiveFovLH((float)Math.PI/4, 1, 1, 1000));

			wm.Scene.SelectEnt(f);
			// The vector is a destination for the group's centre, not an offset: the centre (128,
			// 128) goes to (28, 28), so a moves from X 100 to 0 and b from 156 to 56, both to Z
			// 28.
			wm.Scene.MoveSelectedEnts(new Vector3(28, 0, 28));

			Assert.True(a.Selected && b.Selected && !behind.Selected);
			Assert.Equal(0.0f, a.Location.X, 3);
			Assert.Equal(56.0f, b.Location.X, 3);
			Assert.Equal(28.0f, b.Location.Z, 3);
			Assert.Equal(-100.0f, behind.Location.Z, 3);
		}

		[Fact]
		public void RotateRaiseAndDeleteWorkOnTheSelection()
		{
			Entity a = Add(Rock, 100, 128);
			Entity b = Add(Rock, 156, 128);
			Entity tree = Add(Tree, 128, 128);
			Add(Tree, 128, -100);
			// The same frustum takes a, b and the tree at (128, 128), but not the tree at z -100.
			wm.Scene.SelectEnt(new Frustrum(Matrix.LookAtLH(new Vector3(128, 50, 0), new Vector3(128, 0, 128), new Vector3(0, 1, 0))
				* Matrix.PerspectiveFovLH((float)Math.PI/4, 1, 1, 1000)));

			// The selection turns about its centre (128, 128): a at (100, 128) goes to (128, 156)
			// and b at (156, 128) to (128, 100), and each yaw grows by π/2.
			wm.Scene.RotateSelectedEnts((float)Math.PI/2, 0, 0);
			wm.Scene.RaiseLowerSelectedEnts(1.5f);

			Assert.Equal(128.0f, a.Location.X, 3);
			Assert.Equal(156.0f, a.Location.Z, 3);
			Assert.Equal(100.0f, b.Location.Z, 3);
			Assert.Equal(Math.PI/2, a.Rotation.Y, 3);
			Assert.Equal(1.5f, b.HeightOffset);

			// This leaves only the far tree; the added rock then survives DeleteEntsOfType(Tree),
			// which removes that tree.
			wm.Scene.DeleteSelectedEnts();
			Assert.Single(wm.Scene.EntList);
			Add(Rock, 0, 0);
			wm.Scene.DeleteEntsOfType(Tree);
			Assert.Same(Rock, ((Entity)Assert.Single(wm.Scene.EntList)).Type);
		}

		[Fact]
		public void MoveSelectedEntsByScreenPointLandsOnTheTerrainThere()
		{
			// One raised point at map (32, 32) lies at world (128, 128), since the fixture spaces
			// map points 4 units apart.
			HeightMap map = new HeightMap(64, 64);
			map.SetHeight(32, 32, 10);
			wm = Fixture.World(map);
			Entity rock = Add(Rock, 100, 100);
			Fixture.Look(wm.ScreenRef, new Vector3(100, 50, 90), new Vector3(100, 0, 100));
			// The selection is taken with the first camera's frustum; the second look then aims at
			// the raised point so the screen centre falls on it.
			wm.Scene.SelectEnt(wm.ScreenRef.frustrum);
			Fixture.Look(wm.ScreenRef, new Vector3(128, 60, 118), new Vector3(128, 10, 128));

			wm.Scene.MoveSelectedEnts(320, 240);

			Assert.Equal(128.0f, rock.Location.X, 2);
			Assert.Equal(10.0f, rock.Location.Y, 2);
			Assert.Equal(128.0f, rock.Location.Z, 2);
		}

		[Fact]
		public void ScatterKeepsToGentleGroundAndApplyGravitySetsEachOnTheTerrain()
		{
			// Flat ground for map x below 32, then 8 higher per map step, so in world terms the
			// ground rises 2 per unit from X 128.
			HeightMap map = new HeightMap(64, 64);
			for(int y = 0; y < 64; y++)
				for(int x = 32; x < 64; x++)
					map.SetHeight(x, y, (x-32)*8);
			wm = Fixture.World(map);

			// Some of the 200 trees are expected to be rejected on the slope, so the count lands
			// between 20 and 199.
			wm.Scene.Scatter(Tree, 200);
			Entity first = (Entity)wm.Scene.EntList[0];
			// The first tree gets an offset, a tilt and a wrong height so that ApplyGravity can be
			// seen to reset the height to terrain plus offset and to clear the tilt.
			first.HeightOffset = 1.5f;
			first.rotation.X = 0.3f;
			first.location.Y = 99;
			wm.Scene.ApplyGravity(0);

			Assert.InRange(wm.Scene.EntList.Count, 20, 199);
			// the last row and column keep straight-up normals, so the slope is looked at short of them
			Assert.DoesNotContain(wm.Scene.EntList.Cast<Entity>(), e => e.Location.X >= 128 && e.Location.X < 248 && e.Location.Z < 248);
			Vector3 n;
			Assert.Equal(wm.GetTerrainHeight(first.Location.X, first.Location.Z, out n) + 1.5f, first.Location.Y, 3);
			Assert.Equal(0.0f, first.Rotation.X);
		}

		[Fact]
		public void PhotonCollisionHitsAnEntitysMeshAndNothingElse()
		{
			// The marker has no mesh, so the downward ray at (60, 40) is expected to miss.
			Add(Marker, 60, 40);
			Entity rock = Add(Rock, 40, 40);
			rock.rotation.Y = (float)Math.PI/4;

			Assert.True(wm.Scene.PhotonCollision(new Vector3(40, 10, 40), new Vector3(0, -1, 0)));
			// A level ray at height 1, starting 10 units short of the rock and heading toward it,
			// hits its side.
			Assert.True(wm.Scene.PhotonCollision(new Vector3(40, 1, 30), new Vector3(0, 0, 1)));
			Assert.False(wm.Scene.PhotonCollision(new Vector3(41.2f, 10, 41.2f), new Vector3(0, -1, 0)));
			Assert.False(wm.Scene.PhotonCollision(new Vector3(60, 10, 40), new Vector3(0, -1, 0)));
			// A ray pointing up from above the rock misses, so only hits ahead along the direction
			// count.
			Assert.False(wm.Scene.PhotonCollision(new Vector3(40, 10, 40), new Vector3(0, 1, 0)));
		}

		[Fact]
		public void SavedObjectsLoadBackAndAnEntityWritesItselfAsText()
		{
			Entity tree = Add(Tree, 10, 20);
			tree.rotation.Y = 1.5f;
			tree.HeightOffset = 2;
			tree.ScriptName = "grow";
			Add(Rock, 30, 40);
			string file = Path.GetTempFileName();

			wm.Scene.SaveObjects(file);
			WorldManager other = Fixture.FlatWorld();
			other.Scene.LoadObjects(file, types);

			Assert.Equal(2, other.Scene.EntList.Count);
			Entity loaded = Assert.IsType<Vegetation>(other.Scene.EntList[0]);
			Assert.Same(Tree, loaded.Type);
			Assert.Equal(new float[] { 10, 0, 20, 1.5f, 2 }, new float[] { loaded.Location.X, loaded.Location.Y, loaded.Location.Z, loaded.Rotation.Y, loaded.HeightOffset });
			Assert.Equal("grow", loaded.ScriptName);
			Assert.NotNull(loaded.EntMesh);
			Assert.IsType<StaticObject>(other.Scene.EntList[1]);

			StringWriter text = new StringWriter();
			// A fixed "\n" keeps the expected string the same on any platform.
			text.NewLine = "\n";
			loaded.WriteToTextFile(text);
			// The format is the kind, the script name, the location, the rotation as x y z, the
			// height offset and an [end] line.
			Assert.Equal("vegetation\ngrow\n10 0 20\n0 1.5 0\n2\n[end]\n", text.ToString());
		}

		[Fact]
		public void DrawEntsCullsAndDrawsFarVegetationAsAnImposter()
		{
			Add(Tree, 100, 75);
			Add(Tree, 100, 160);
			Add(Rock, 100, 0);
			Add(Marker, 100, 90);
			// The camera at (100, 5, 60) looks toward +Z: the rock at z 0 is behind it, the tree
			// at 75 is near and the tree at 160 is far.
			Camera3D cam = Fixture.Look(wm.ScreenRef, new Vector3(100, 5, 60), new Vector3(100, 0, 100));

			wm.Scene.DrawEnts(cam);
			// The near tree draws its 12-triangle mesh and the far tree a 2-triangle imposter; the
			// rock is culled and the marker has nothing to draw.
			Assert.Equal(12 + 2, wm.ScreenRef.device.PrimitivesDrawn);

			wm.Scene.DrawShadowEnts();
			// The counter keeps counting from the draw pass, and the shadow pass adds 12 for each
			// of the three entities with a mesh, the culled rock included.
			Assert.Equal(14 + 3*12, wm.ScreenRef.device.PrimitivesDrawn);
		}
	}
}

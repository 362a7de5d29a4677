/*
 * Tests EntityTypeList. A type is read from its ini file and cached by path. A missing file gives
 * an empty type, and adding the same path again throws. Importing a .mob reads its type names, and
 * its records become entities placed in the scene. A file with an unexpected magic number is
 * refused without adding anything. FillTreeView groups types under their category and adds nothing
 * more when run a second time. Fixture.WriteMob writes the .mob files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MOBLoader;
using Xunit;

namespace World.Tests
{
	public class EntityTypeTests
	{
		/// <summary>
		/// Paths are relative to the start folder, as TypePath makes them; they are also the keys
		/// of typeList, as the indexing by rock below relies on.
		/// </summary>
		string tree = Fixture.TypePath("small_tree.ini");
		string rock = Fixture.TypePath("rock.ini");

		[Fact]
		public void TypeReadsItsFileAndTheListRegistersAnUnknownPathOnce()
		{
			EntityTypeList list = new EntityTypeList();
			EntityType t = list.GetEntityType(tree);

			Assert.Equal("vegetation", t.Type);
			Assert.Equal("small tree", t.Name);
			Assert.Same(t, list.GetEntityType(tree));
		}

		[Fact]
		public void MissingTypeFileGivesAnEmptyTypeAndADuplicateIsRefused()
		{
			EntityTypeList list = new EntityTypeList();

			// A missing file gives a type whose Type is empty rather than an exception, but its
			// path is still registered, so the second add throws.
			Assert.Equal("", list.AddType(Fixture.TypePath("missing.ini")).Type);
			Assert.Throws<ArgumentException>(() => list.AddType(Fixture.TypePath("missing.ini")));
		}

		[Fact]
		public void ImportListFromMobReadsTheTypeNamesAndRefusesAnotherMagic()
		{
			EntityTypeList list = new EntityTypeList();
			list.ImportListFromMOB(Fixture.WriteMob(1329869901, new string[] { rock, tree }));

			Assert.Equal(2, list.typeList.Count);
			Assert.Equal("rock", ((EntityType)list.typeList[rock]).Type);
			Assert.Throws<FileLoadException>(() => list.ImportListFromMOB(Fixture.WriteMob(1329869902, new string[] { "other" })));
			// The refused file left the list untouched.
			Assert.Equal(2, list.typeList.Count);
		}

		[Fact]
		public void ImportMobPlacesEachRecordWithItsTypeInTheScene()
		{
			WorldManager wm = Fixture.FlatWorld();
			FileEntObject e = new FileEntObject();
			// Type indexes the file's type names from zero, so 1 picks the tree.
			e.Type = 1;
			e.x = 0.25f;
			e.y = 0.75f;
			// Yaw is given in degrees; the entity holds it in radians, 90 giving pi/2.
			e.yaw = 90;

			new EntityTypeList().ImportMOB(Fixture.WriteMob(1329869901, new string[] { rock, tree }, e), wm, wm.ScreenRef);

			Entity placed = Assert.IsType<Vegetation>(Assert.Single(wm.Scene.EntList.Cast<Entity>()));
			Assert.Equal("small tree", placed.Type.Name);
			// The world is 64 cells 4 units apart, 256 across: x 0.25 gives 64, and the expected Z
			// of 64 equals (1 - 0.75) * 256.
			Assert.Equal(64.0f, placed.Location.X, 3);
			Assert.Equal(64.0f, placed.Location.Z, 3);
			Assert.Equal(Math.PI/2, placed.Rotation.Y, 3);
		}

		[Fact]
		public void FillTreeViewGroupsTypesByCategoryOnce()
		{
			EntityTypeList list = new EntityTypeList();
			list.AddType(rock);
			list.AddType(tree);
			TreeView tv = new TreeView();
			// The groups go under this first root node.
			tv.Nodes.Add("types");

			list.FillTreeView(tv);
			list.FillTreeView(tv);

			TreeNode[] groups = tv.Nodes[0].Nodes.Cast<TreeNode>().OrderBy(n => n.Text).ToArray();
			Assert.Equal(new string[] { "rock", "vegetation" }, groups.Select(n => n.Text));
			TreeNode treeNode = Assert.Single(groups[1].Nodes.Cast<TreeNode>());
			Assert.Equal("small tree", treeNode.Text);
			// A leaf keeps the type's path in its Tag.
			Assert.Equal(tree, treeNode.Tag);
		}
	}
}

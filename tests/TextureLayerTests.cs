/*
 * Exercises terrain texture layers, whose alpha mask is either generated from the terrain by a
 * rule (slope, height above the water, base) or painted by the user. Each mask is kept both as the
 * AlphaMap colour array and as a device texture. The tests compare that array with texels read
 * back from the texture, and check the raw bytes, the binary stream and the XML that a layer
 * writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace World.Tests
{
	public class TextureLayerTests
	{
		WorldManager wm = Fixture.FlatWorld();

		/// <summary>
		/// Builds the layer on whatever world wm holds at the time, with water.bmp as its texture
		/// and a default size that matches the 64-point map.
		/// </summary>
		TextureLayer Layer(string name, TexGen rule, int w = 64, int h = 64)
		{
			return new TextureLayer(wm.ScreenRef, wm, name, w, h, wm.ScreenRef.TM.ReserveSpace(@"..\base\art\land\water.bmp"), rule, false, null, 0);
		}

		uint DeviceTexel(TextureLayer layer, int x, int y)
		{
			// The texels are read as a 64-by-64 array indexed row first, hence [y, x].
			uint[,] texels = (uint[,])layer.AlphaMask.DXT.LockRectangle(typeof(uint), 0, LockFlags.None, 64, 64);
			layer.AlphaMask.DXT.UnlockRectangle(0);
			return texels[y, x];
		}

		[Fact]
		public void GeneratedMasksFollowTheirRule()
		{
			HeightMap map = new HeightMap(64, 64);
			for(int y = 0; y < 64; y++)
				for(int x = 32; x < 64; x++)
					map.SetHeight(x, y, (x-32)*8);
			wm = Fixture.World(map);
			wm.Ocean.SeaLevel = 20;

			TextureLayer slope = Layer("rock", TexGen.Slope);
			TextureLayer water = Layer("sand", TexGen.WaterHeight);

			Assert.Equal(0, slope.AlphaMap[10+10*64].A);
			// Flat ground gives 0 and the steep side 242.
			Assert.Equal(242, slope.AlphaMap[40+10*64].A);
			// The device texture holds the same ARGB value as the array.
			Assert.Equal((uint)slope.AlphaMap[40+10*64].ToArgb(), DeviceTexel(slope, 40, 10));
			// a mask larger than the terrain: pixel (4x, 4y) lies over the map's point (x, y)
			TextureLayer fine = Layer("fine", TexGen.Slope, 256, 256);
			Assert.Equal(new int[] { 0, 242 }, new int[] { fine.AlphaMap[40+40*256].A, fine.AlphaMap[160+40*256].A });
			// a mask wider than it is high keeps its pixels where the square one has them
			TextureLayer wide = Layer("wide", TexGen.Slope, 64, 32);
			Assert.Equal((uint)slope.AlphaMap[40+10*64].ToArgb(), DeviceTexel(wide, 40, 10));
			// Ground under the sea level of 20 gives 255, x 35 (height 24) gives 254, and x 50
			// (height 144) gives 0.
			Assert.Equal(new int[] { 255, 254, 0 }, new int[] { water.AlphaMap[10+10*64].A, water.AlphaMap[35+10*64].A, water.AlphaMap[50+10*64].A });
			Assert.Equal(255, Layer("base", TexGen.Base).AlphaMap[40+10*64].A);
			// A base layer starts full and a user layer starts empty.
			Assert.Equal(0, Layer("paint", TexGen.User).AlphaMap[40+10*64].A);
		}

		[Fact]
		public void PaintAddsAndErasesOnAUserLayerAndIsRefusedOnAGeneratedOne()
		{
			// The view centre falls near map (32, 32), where the brush is applied.
			Fixture.Look(wm.ScreenRef, new Vector3(130, 100, 100), new Vector3(130, 0, 130));
			TextureLayer user = Layer("paint", TexGen.User);
			TextureLayer slope = Layer("rock", TexGen.Slope);

			user.Paint(320, 240, 4, 1);
			user.Paint(320, 240, 4, 1);
			// Each stroke with value 1 adds 32, so two give 64; map (32, 36) lies outside the
			// brush.
			Assert.Equal(64, user.AlphaMap[32+32*64].A);
			Assert.Equal(0, user.AlphaMap[32+36*64].A);
			// Value 0 erases, taking 32 back off.
			user.Paint(320, 240, 4, 0);
			Assert.Equal(32, user.AlphaMap[32+32*64].A);
			// The device texel is white with alpha 0x20, which is 32.
			Assert.Equal(0x20FFFFFFu, DeviceTexel(user, 32, 32));

			slope.Paint(320, 240, 4, 1);
			// A generated layer ignores painting.
			Assert.Equal(0, slope.AlphaMap[32+32*64].A);
		}

		[Fact]
		public void LayerWritesItsMaskAndSettingsAndReadsThemBack()
		{
			Fixture.Look(wm.ScreenRef, new Vector3(130, 100, 100), new Vector3(130, 0, 130));
			TextureLayer user = Layer("grass", TexGen.User);
			user.Paint(320, 240, 4, 1);
			string data = Path.GetTempFileName(), file = Path.GetTempFileName();

			// One byte of alpha is written per pixel, 64*64 in all.
			user.WriteData(data);
			BinaryFormatter bin = new BinaryFormatter();
			using(FileStream fs = File.Create(file))
				user.WriteFile(fs, bin);
			TextureLayer other = Layer("other", TexGen.Slope);
			using(FileStream fs = File.OpenRead(file))
				other.ReadFile(fs, bin);
			StringWriter text = new StringWriter();
			user.WriteToXml(new XmlTextWriter(text));

			byte[] alpha = File.ReadAllBytes(data);
			Assert.Equal(64*64, alpha.Length);
			Assert.Equal(32, alpha[32+32*64]);
			Assert.Equal("grass", other.Name);
			Assert.Equal(TexGen.User, other.TexGenMode);
			Assert.Same(user.LayerTexture, other.LayerTexture);
			Assert.Equal(alpha, other.AlphaMap.Select(c => c.A));
			Assert.Equal(0x20FFFFFFu, DeviceTexel(other, 32, 32));
			// The XML has no declaration, only one element for each setting.
			Assert.Equal(@"<Layer><Name>grass</Name><TextureName>..\base\art\land\water.bmp</TextureName><TexGenRule>User</TexGenRule><Width>64</Width><Height>64</Height></Layer>", text.ToString());
		}
	}
}

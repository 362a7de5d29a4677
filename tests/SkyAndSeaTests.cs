/*
 * Exercises the atmosphere, sky box and ocean. The tests check that their settings reach the
 * device render state and the screen's frustum, that each loads back what it saves through
 * Fixture.Saved, and how many primitives each draw adds. The device's state and primitive counter
 * are read straight after each call.
 */
using System;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ScreenLib;
using Xunit;

namespace World.Tests
{
	public class SkyAndSeaTests
	{
		const string art = @"..\base\art\land\";

		[Fact]
		public void AtmospherePutsFogAndViewDistanceOnTheDeviceAndLoadsWhatItSaves()
		{
			ScreenManager screen = Fixture.Screen();
			Atmosphere a = new Atmosphere(screen);
			a.FogStart = 50;
			a.FogColor = Color.FromArgb(200, 10, 20, 30);
			a.ViewDistance = 500;

			Assert.Equal(50.0f, screen.device.RenderState.FogStart);
			// FogEnd is expected at 1000 even though the test never sets it.
			Assert.Equal(1000.0f, screen.device.RenderState.FogEnd);
			Assert.Equal(a.FogColor, screen.device.RenderState.FogColor);
			// ViewDistance 500 is expected to become the frustum's far limit: a box near z 400 is
			// reported as inside (2), and one near z 600 as outside (0).
			Assert.Equal(2, screen.frustrum.BoxInFrustrum(new Vector3(-1, -1, 400), new Vector3(1, 1, 402)));
			Assert.Equal(0, screen.frustrum.BoxInFrustrum(new Vector3(-1, -1, 600), new Vector3(1, 1, 602)));

			Atmosphere loaded = new Atmosphere(screen, Fixture.Saved(a.Save));
			Assert.Equal(new float[] { 50, 1000, 500 }, new float[] { loaded.FogStart, loaded.FogEnd, loaded.ViewDistance });
			Assert.Equal(a.FogColor.ToArgb(), loaded.FogColor.ToArgb());
			loaded.DrawSky(new Camera3D());
			// The sky box draws 12 triangles, two for each of its six faces.
			Assert.Equal(12, screen.device.PrimitivesDrawn);
			loaded.DrawSkyBox = false;
			loaded.DrawSky(new Camera3D());
			// With DrawSkyBox off, the counter stays at 12, so nothing more is drawn.
			Assert.Equal(12, screen.device.PrimitivesDrawn);
		}

		[Fact]
		public void SkyBoxKeepsAFaceThatCannotBeReadLoadsWhatItSavesAndDraws()
		{
			ScreenManager screen = Fixture.Screen();
			SkyBox sky = new SkyBox(screen, art+"skytop.bmp", art+"skywest.bmp", art+"skynorth.bmp", art+"skyeast.bmp", art+"skysouth.bmp", art+"skybottom.bmp");
			// An unreadable file is refused and the east face keeps its previous image, while a
			// readable one replaces the west face.
			sky.EastImage = art+"missing.bmp";
			sky.WestImage = art+"water.bmp";

			Assert.Equal(art+"skyeast.bmp", sky.EastImage);
			SkyBox loaded = new SkyBox(screen, Fixture.Saved(sky.SaveXML));
			Assert.Equal(new string[] { "skynorth", "skyeast", "skysouth", "water", "skytop", "skybottom" },
				new string[] { loaded.NorthImage, loaded.EastImage, loaded.SouthImage, loaded.WestImage, loaded.UpImage, loaded.DownImage }
				.Select(n => System.IO.Path.GetFileNameWithoutExtension(n.Replace('\\', '/'))));

			Camera3D cam = new Camera3D();
			cam.Position = new Vector3(5, 6, 7);
			sky.Draw(cam);
			Assert.Equal(12, screen.device.PrimitivesDrawn);
			// After drawing, z writes are back on and the world matrix is the identity, so later
			// draws start from a plain state.
			Assert.True(screen.device.RenderState.ZBufferWriteEnable);
			Assert.Equal(Matrix.Identity, screen.device.Transform.World);
		}

		[Fact]
		public void OceanSetsTheWaterHeightAndLoadsWhatItSaves()
		{
			WorldManager wm = Fixture.FlatWorld();
			wm.Ocean.SeaLevel = 5;

			Ocean loaded = new Ocean(wm.ScreenRef, Fixture.Saved(wm.Ocean.SaveXML), wm);

			// Setting SeaLevel also sets the world's WaterHeight.
			Assert.Equal(5.0f, wm.WaterHeight);
			Assert.Equal(5.0f, loaded.SeaLevel);
			// The water texture was never set, so the loaded ocean is expected to carry water.bmp.
			Assert.Equal(art+"water.bmp", loaded.WaterTexture);
		}

		[Fact]
		public void OceanDrawsItsQuadPlainAndRefractedThroughTheTurningBumpMap()
		{
			WorldManager wm = Fixture.FlatWorld();
			Device device = wm.ScreenRef.device;
			wm.Ocean.Update(new HPTimer());

			wm.Ocean.DrawWater();
			// The plain water quad is two triangles, and the refracted draw adds two more.
			Assert.Equal(2, device.PrimitivesDrawn);
			wm.Ocean.DrawWaterRefracted(new ScreenTexture(wm.ScreenRef, 64, 64, Format.A8R8G8B8, true));
			Assert.Equal(4, device.PrimitivesDrawn);

			TextureState bump = device.TextureState[0];
			// The bump matrix's first row may turn over time, but its length is expected to stay
			// 0.04.
			Assert.Equal(0.04, Math.Sqrt(bump.BumpEnvironmentMaterial00*bump.BumpEnvironmentMaterial00 + bump.BumpEnvironmentMaterial01*bump.BumpEnvironmentMaterial01), 4);
			Assert.Equal(1, device.TextureState[1].TextureCoordinateIndex);
			int pitch;
			// the centre texel of the bump map: du 64+32+16, dv 0
			System.IO.Stream texels = device.GetTexture(0).LockRectangle(0, LockFlags.None, out pitch);
			// Row 256 and texel 256 of a two-byte-per-texel map, that is, the centre of a 512-wide
			// texture.
			texels.Position = 256*pitch + 256*2;
			Assert.Equal(new int[] { 112, 0 }, new int[] { texels.ReadByte(), texels.ReadByte() });
		}
	}
}

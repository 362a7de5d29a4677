/*
 * Drives the world's dynamics solver on a flat height map: a box dropped from above is stepped
 * until it settles, then pushed along X. The test then checks where the box rests, that it moved,
 * the gravity round trip, how much was drawn and the device's world transform. A second test
 * passes rotations through DxHelpers' DirectX-to-Ode conversions and back, and compares the turned
 * points with turning them directly.
 */
using System.Reflection;
using Microsoft.DirectX;
using World.Dynamics;
using Xunit;

namespace World.Tests
{
	public class DynamicsTests
	{
		/// <summary>
		/// Where the box is: it keeps its geom to itself, and Draw places the mesh by its transform.
		/// </summary>
		static Vector3 Where(Box box)
		{
			// Reads Box's private "geom" field by reflection, so renaming that field makes
			// GetField return null and this line throw.
			Ode.Geom geom = (Ode.Geom)typeof(Box).GetField("geom", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			Matrix m = DxHelpers.GetTransform(geom);
			// With row vectors the translation sits in the fourth row, M41 to M43.
			return new Vector3(m.M41, m.M42, m.M43);
		}

		[Fact]
		public void BoxDroppedOntoTheTerrainComesToRestAndAForceMovesIt()
		{
			// All heights are 10, so a box 1 unit tall should rest with its centre at 10.5, as the
			// first assertion checks.
			HeightMap map = new HeightMap(64, 64);
			for(int y = 0; y < 64; y++)
				for(int x = 0; x < 64; x++)
					map.SetHeight(x, y, 10);
			WorldManager wm = Fixture.World(map);
			Solver solver = wm.DynamicsSolver;
			Box box = new Box(solver, 2, 1, 2, wm.ScreenRef);
			box.SetLocation(100, 20, 100);

			// 240 steps of 1/60 s give four simulated seconds to settle.
			for(int i = 0; i < 240; i++)
				solver.Step(1/60.0f);
			Vector3 rest = Where(box);
			for(int i = 0; i < 20; i++)
			{
				// The force is added before every step, because ODE clears a body's accumulated
				// force after each step.
				box.AddForce(100, 0, 0);
				solver.Step(1/60.0f);
			}
			solver.Gravity = new xVector3(0, -9.5f, 0);
			box.Draw(wm.ScreenRef);

			Assert.Equal(10.5f, rest.Y, 1);
			Assert.True(Where(box).X > rest.X + 0.5f);
			Assert.Equal(10.5f, Where(box).Y, 1);
			Assert.Equal(-9.5f, solver.Gravity.Y);
			// The stub box mesh adds 12 faces per DrawSubset, so 12 means exactly one draw.
			Assert.Equal(12, wm.ScreenRef.device.PrimitivesDrawn);
			Assert.Equal(Matrix.Identity, wm.ScreenRef.device.Transform.World);
		}

		[Fact]
		public void DxHelpersTurnPointsAsTheRotationDoes()
		{
			Matrix turn = Matrix.RotationY(0.7f);
			Vector3 expected = new Vector3(1, 2, 3), p = expected;
			expected.TransformCoordinate(turn);
			p.TransformCoordinate(DxHelpers.Ode2DxMatrix(DxHelpers.Dx2OdeMatrix3(turn)));
			// A yaw-only quaternion of the same 0.7 as RotationY, so it should turn the point the
			// same way.
			Quaternion q = DxHelpers.Ode2DxQuaternion(DxHelpers.Dx2OdeQuaternion(Quaternion.RotationYawPitchRoll(0.7f, 0, 0)));
			Vector3 r = new Vector3(1, 2, 3);
			r.TransformCoordinate(Matrix.RotationQuaternion(q));

			Assert.Equal(new float[] { expected.X, expected.Y, expected.Z }, new float[] { p.X, p.Y, p.Z }, new FloatNear());
			Assert.Equal(new float[] { expected.X, expected.Y, expected.Z }, new float[] { r.X, r.Y, r.Z }, new FloatNear());
		}
	}
}

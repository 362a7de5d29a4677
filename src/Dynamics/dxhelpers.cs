/*
 * Converts between ODE's math types and Managed DirectX's, narrowing to float on the way to
 * DirectX. GetTransform chains the vector and quaternion conversions to turn a geom's position and
 * rotation into a DirectX world matrix, which Box.Draw loads before drawing its mesh.
 */
using Microsoft.DirectX;

namespace World.Dynamics
{
	public class DxHelpers
	{
		/// <summary>
		/// Only the 3x3 rotation is copied; the translation row is zero and M44 is one, so the result
		/// is a pure rotation.
		/// </summary>
		public static Microsoft.DirectX.Matrix Ode2DxMatrix(Ode.Matrix3 m)
		{
			Microsoft.DirectX.Matrix o = new Matrix();
			o.M11 = (float)m.m11;	o.M12 = (float)m.m12;	o.M13 = (float)m.m13;	o.M14 = 0.0f;
			o.M21 = (float)m.m21;	o.M22 = (float)m.m22;	o.M23 = (float)m.m23;	o.M24 = 0.0f;
			o.M31 = (float)m.m31;	o.M32 = (float)m.m32;	o.M33 = (float)m.m33;	o.M34 = 0.0f;
			o.M41 = 0.0f;			o.M42 = 0.0f;			o.M43 = 0.0f;			o.M44 = 1.0f;
			
			return o;
		}
		
		/// <summary>
		/// Copies only the 3x3 block, so any translation or projection held in the DirectX matrix's
		/// fourth row and column is dropped.
		/// </summary>
		public static Ode.Matrix3 Dx2OdeMatrix3(Microsoft.DirectX.Matrix dxM)
		{
			Ode.Matrix3 o = new Ode.Matrix3();
			o.m11 = dxM.M11;	o.m12 = dxM.M12;	o.m13 = dxM.M13;
			o.m21 = dxM.M21;	o.m22 = dxM.M22;	o.m23 = dxM.M23;
			o.m31 = dxM.M31;	o.m32 = dxM.M32;	o.m33 = dxM.M33;
			return o;
		}
		
		public static Microsoft.DirectX.Quaternion Ode2DxQuaternion(Ode.Quaternion odeQ)
		{
			// The DirectX constructor takes x, y, z, w in that order, so each component keeps its
			// name across the conversion.
			Quaternion dxQ = new Quaternion((float)odeQ.X,(float)odeQ.Y,(float)odeQ.Z,(float)odeQ.W);
			return dxQ;
		}
		
		public static Ode.Quaternion Dx2OdeQuaternion(Microsoft.DirectX.Quaternion dxQ)
		{
			Ode.Quaternion odeQ = new Ode.Quaternion();
			
			odeQ.W = dxQ.W; odeQ.X = dxQ.X; odeQ.Y = dxQ.Y; odeQ.Z = dxQ.Z;
			return odeQ;
		}
		
		public static Microsoft.DirectX.Vector3 Ode2DxVector3(Ode.Vector3 odeV)
		{
			return new Vector3((float)odeV.X,(float)odeV.Y,(float)odeV.Z);
		}
		
		public static Ode.Vector3 Dx2OdeVector3(Microsoft.DirectX.Vector3 dxV)
		{
			return new Ode.Vector3(dxV.X, dxV.Y, dxV.Z);
		}
		
		public static Microsoft.DirectX.Matrix GetTransform(Ode.Geom geom)
		{
			Vector3 pos = Ode2DxVector3(geom.Position);
			Quaternion rot = Ode2DxQuaternion(geom.Rotation.ToQuaternion());
			// DirectX multiplies row vectors, so this product rotates a point first and then
			// translates it to the geom's position.
			return Microsoft.DirectX.Matrix.RotationQuaternion(rot)*Microsoft.DirectX.Matrix.Translation(pos);
		}
		
	}
}

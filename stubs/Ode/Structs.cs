// Stand-in for the ODE .NET wrapper (namespace Ode), which no package registry serves: its value
// types, laid out as Debian's libode8 (double precision) lays out the C structs they hand on to.
using System;
using System.Runtime.InteropServices;

namespace Ode
{
	public struct Vector3
	{
		public double X, Y, Z;

		public Vector3(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}

	public struct Quaternion
	{
		public double W, X, Y, Z;
	}

	public struct Matrix3
	{
		public double m11, m12, m13;
		public double m21, m22, m23;
		public double m31, m32, m33;

		// A dMatrix3 is row-major with a padding column: element (i,j) at i*4+j.
		internal static Matrix3 FromOde(double[] r)
		{
			Matrix3 m;
			m.m11 = r[0]; m.m12 = r[1]; m.m13 = r[2];
			m.m21 = r[4]; m.m22 = r[5]; m.m23 = r[6];
			m.m31 = r[8]; m.m32 = r[9]; m.m33 = r[10];
			return m;
		}

		public Quaternion ToQuaternion()
		{
			double[] r = { m11, m12, m13, 0, m21, m22, m23, 0, m31, m32, m33, 0 };
			double[] q = new double[4];
			Native.dQfromR(q, r);
			Quaternion o;
			o.W = q[0]; o.X = q[1]; o.Y = q[2]; o.Z = q[3];
			return o;
		}
	}

	// The dContact* mode flags of contact.h.
	[Flags]
	public enum SurfaceMode
	{
		Bounce = 0x004,
		SoftERP = 0x008,
		SoftCFM = 0x010
	}

	// dContactGeom: pos and normal are dVector3s (four doubles each).
	[StructLayout(LayoutKind.Explicit, Size = 96)]
	public struct ContactGeom
	{
		[FieldOffset(0)] public Vector3 pos;
		[FieldOffset(32)] public Vector3 normal;
		[FieldOffset(64)] public double depth;
		[FieldOffset(72)] public IntPtr g1;
		[FieldOffset(80)] public IntPtr g2;
		[FieldOffset(88)] public int side1;
		[FieldOffset(92)] public int side2;
	}

	// dSurfaceParameters.
	[StructLayout(LayoutKind.Sequential)]
	public struct SurfaceParameters
	{
		public SurfaceMode mode;
		public double mu, mu2;
		public double rho, rho2, rhoN;
		public double bounce, bounce_vel;
		public double soft_erp, soft_cfm;
		public double motion1, motion2, motionN;
		public double slip1, slip2;
	}

	// dContact: 120 bytes of surface, 96 of contact geom, then fdir1 (a dVector3).
	[StructLayout(LayoutKind.Explicit, Size = 248)]
	public struct Contact
	{
		[FieldOffset(0)] public SurfaceParameters Surface;
		[FieldOffset(120)] public ContactGeom Geom;
		[FieldOffset(216)] public Vector3 FDir1;

		public static Contact[] FromContactGeomArray(ContactGeom[] geoms)
		{
			Contact[] contacts = new Contact[geoms.Length];
			for (int i = 0; i < geoms.Length; i++)
				contacts[i].Geom = geoms[i];
			return contacts;
		}
	}
}

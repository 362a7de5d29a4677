// Stand-in for the ODE .NET wrapper (namespace Ode), which no package registry serves: the entry
// points of Debian's libode8 (double precision: dReal is double) that the wrapper types hand on to.
using System;
using System.Runtime.InteropServices;

namespace Ode
{
	/// <summary>
	/// P/Invoke entry points into libode.so.8 in double precision. The static constructor runs
	/// dInitODE2 before any member is first used. Read copies a vector or matrix out of the memory
	/// libode returns. NearCallback is the cdecl delegate that dSpaceCollide calls for each pair of
	/// geoms.
	/// </summary>
	internal static class Native
	{
		const string Lib = "libode.so.8";

		// Every call goes through this class, so ODE is initialised before the first of them.
		static Native()
		{
			dInitODE2(0);
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void NearCallback(IntPtr data, IntPtr o1, IntPtr o2);

		// A dVector3 or dMatrix3 that libode hands back by pointer, copied out.
		internal static double[] Read(IntPtr p, int count)
		{
			double[] d = new double[count];
			Marshal.Copy(p, d, 0, count);
			return d;
		}

		[DllImport(Lib)] static extern int dInitODE2(uint flags);

		[DllImport(Lib)] internal static extern IntPtr dWorldCreate();
		[DllImport(Lib)] internal static extern void dWorldSetGravity(IntPtr w, double x, double y, double z);
		[DllImport(Lib)] internal static extern void dWorldGetGravity(IntPtr w, [Out] double[] gravity);
		[DllImport(Lib)] internal static extern void dWorldSetCFM(IntPtr w, double cfm);
		[DllImport(Lib)] internal static extern void dWorldSetERP(IntPtr w, double erp);
		[DllImport(Lib)] internal static extern void dWorldSetQuickStepNumIterations(IntPtr w, int num);
		[DllImport(Lib)] internal static extern int dWorldQuickStep(IntPtr w, double stepsize);

		[DllImport(Lib)] internal static extern IntPtr dSimpleSpaceCreate(IntPtr space);
		[DllImport(Lib)] internal static extern void dSpaceCollide(IntPtr space, IntPtr data, NearCallback callback);

		[DllImport(Lib)] internal static extern IntPtr dCreateBox(IntPtr space, double lx, double ly, double lz);
		[DllImport(Lib)] internal static extern IntPtr dGeomTriMeshDataCreate();
		[DllImport(Lib)] internal static extern void dGeomTriMeshDataBuildDouble(IntPtr data, IntPtr vertices, int vertexStride, int vertexCount, IntPtr indices, int indexCount, int triStride);
		[DllImport(Lib)] internal static extern IntPtr dCreateTriMesh(IntPtr space, IntPtr data, IntPtr callback, IntPtr arrayCallback, IntPtr rayCallback);
		[DllImport(Lib)] internal static extern void dGeomSetBody(IntPtr geom, IntPtr body);
		[DllImport(Lib)] internal static extern IntPtr dGeomGetBody(IntPtr geom);
		[DllImport(Lib)] internal static extern IntPtr dGeomGetPosition(IntPtr geom);
		[DllImport(Lib)] internal static extern IntPtr dGeomGetRotation(IntPtr geom);
		[DllImport(Lib)] internal static extern int dCollide(IntPtr o1, IntPtr o2, int flags, [In, Out] ContactGeom[] contacts, int skip);

		[DllImport(Lib)] internal static extern IntPtr dBodyCreate(IntPtr w);
		[DllImport(Lib)] internal static extern void dBodyEnable(IntPtr body);
		[DllImport(Lib)] internal static extern void dBodyDisable(IntPtr body);
		[DllImport(Lib)] internal static extern void dBodySetPosition(IntPtr body, double x, double y, double z);
		[DllImport(Lib)] internal static extern void dBodySetMass(IntPtr body, double[] mass);
		[DllImport(Lib)] internal static extern void dBodyAddForce(IntPtr body, double fx, double fy, double fz);
		[DllImport(Lib)] internal static extern int dAreConnected(IntPtr b1, IntPtr b2);

		[DllImport(Lib)] internal static extern void dMassSetBox(double[] mass, double density, double lx, double ly, double lz);
		[DllImport(Lib)] internal static extern void dMassAdjust(double[] mass, double newMass);

		[DllImport(Lib)] internal static extern IntPtr dJointGroupCreate(int maxSize);
		[DllImport(Lib)] internal static extern void dJointGroupEmpty(IntPtr group);
		[DllImport(Lib)] internal static extern IntPtr dJointCreateContact(IntPtr w, IntPtr group, ref Contact contact);
		[DllImport(Lib)] internal static extern void dJointAttach(IntPtr joint, IntPtr body1, IntPtr body2);

		[DllImport(Lib)] internal static extern void dQfromR([Out] double[] q, double[] r);
	}
}

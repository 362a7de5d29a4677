// Stand-in for the ODE .NET wrapper (namespace Ode), which no package registry serves: the world,
// space, geom, body, mass and joint types its callers use, each handing on to Debian's libode8.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ode
{
	public delegate void CollideHandler(Geom o1, Geom o2);

	public class World
	{
		internal readonly IntPtr Handle = Native.dWorldCreate();

		public void SetGravity(double x, double y, double z)
		{
			Native.dWorldSetGravity(Handle, x, y, z);
		}

		public Vector3 GetGravity()
		{
			double[] g = new double[4];
			Native.dWorldGetGravity(Handle, g);
			return new Vector3(g[0], g[1], g[2]);
		}

		public double CFM
		{
			set { Native.dWorldSetCFM(Handle, value); }
		}

		public double ERP
		{
			set { Native.dWorldSetERP(Handle, value); }
		}

		public int QuickStepNumIterations
		{
			set { Native.dWorldSetQuickStepNumIterations(Handle, value); }
		}

		public void QuickStep(double stepsize)
		{
			Native.dWorldQuickStep(Handle, stepsize);
		}
	}

	public abstract class Space
	{
		internal IntPtr Handle;
		// Held in a field so the GC keeps the delegate while libode calls it.
		Native.NearCallback nearCallback;

		public void Collide(CollideHandler handler)
		{
			nearCallback = delegate(IntPtr data, IntPtr o1, IntPtr o2) { handler(Geom.Geoms[o1], Geom.Geoms[o2]); };
			Native.dSpaceCollide(Handle, IntPtr.Zero, nearCallback);
		}
	}

	public class SimpleSpace : Space
	{
		public SimpleSpace()
		{
			Handle = Native.dSimpleSpaceCreate(IntPtr.Zero);
		}
	}

	public class JointGroup
	{
		internal readonly IntPtr Handle = Native.dJointGroupCreate(0);

		public void Empty()
		{
			Native.dJointGroupEmpty(Handle);
		}
	}

	public class ContactJoint
	{
		readonly IntPtr handle;

		public ContactJoint(World world, JointGroup group, Contact contact)
		{
			handle = Native.dJointCreateContact(world.Handle, group.Handle, ref contact);
		}

		// A null body is the static world.
		public void Attach(Body b1, Body b2)
		{
			Native.dJointAttach(handle, b1 == null ? IntPtr.Zero : b1.Handle, b2 == null ? IntPtr.Zero : b2.Handle);
		}
	}

	public class Geom
	{
		// The managed geom of each native one, for the collide callback.
		internal static readonly Dictionary<IntPtr, Geom> Geoms = new Dictionary<IntPtr, Geom>();
		internal readonly IntPtr Handle;

		internal Geom(IntPtr handle)
		{
			Handle = handle;
			Geoms[handle] = this;
		}

		// The body this geom is attached to, or null.
		public Body Body
		{
			get
			{
				Body body;
				Body.Bodies.TryGetValue(Native.dGeomGetBody(Handle), out body);
				return body;
			}
		}

		public ContactGeom[] Collide(Geom other, int max)
		{
			ContactGeom[] contacts = new ContactGeom[max];
			int n = Native.dCollide(Handle, other.Handle, max, contacts, Marshal.SizeOf(typeof(ContactGeom)));
			Array.Resize(ref contacts, n);
			return contacts;
		}

		public Vector3 Position
		{
			get
			{
				double[] p = Native.Read(Native.dGeomGetPosition(Handle), 3);
				return new Vector3(p[0], p[1], p[2]);
			}
		}

		public Matrix3 Rotation
		{
			get { return Matrix3.FromOde(Native.Read(Native.dGeomGetRotation(Handle), 12)); }
		}
	}

	public class BoxGeom : Geom
	{
		public BoxGeom(Space space, double lx, double ly, double lz)
			: base(Native.dCreateBox(space.Handle, lx, ly, lz))
		{
		}
	}

	public class TriMeshGeom : Geom
	{
		// libode reads the mesh through the data's pointers, so the data lives as long as the geom.
		internal readonly TriMeshData Data;

		public TriMeshGeom(Space space, TriMeshData data)
			: base(Native.dCreateTriMesh(space.Handle, data.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
		{
			Data = data;
		}
	}

	public class TriMeshData
	{
		internal readonly IntPtr Handle = Native.dGeomTriMeshDataCreate();
		// Unmanaged copies that libode keeps pointers to; they are never moved or freed, as the
		// geoms that use them are never destroyed.
		IntPtr vertexMemory, indexMemory;

		// dTriIndex is 32 bits in Debian's build (dTRIMESH_16BIT_INDICES is not set), so the
		// 16-bit indices are widened; vertices go over as three doubles each.
		public void Build(Vector3[] vertices, short[] indices)
		{
			double[] v = new double[vertices.Length*3];
			for (int i = 0; i < vertices.Length; i++)
			{
				v[i*3] = vertices[i].X;
				v[i*3+1] = vertices[i].Y;
				v[i*3+2] = vertices[i].Z;
			}
			int[] t = new int[indices.Length];
			for (int i = 0; i < indices.Length; i++)
				t[i] = (ushort)indices[i];
			vertexMemory = Marshal.AllocHGlobal(v.Length*sizeof(double));
			indexMemory = Marshal.AllocHGlobal(t.Length*sizeof(int));
			Marshal.Copy(v, 0, vertexMemory, v.Length);
			Marshal.Copy(t, 0, indexMemory, t.Length);
			Native.dGeomTriMeshDataBuildDouble(Handle, vertexMemory, 3*sizeof(double), vertices.Length, indexMemory, t.Length, 3*sizeof(int));
		}
	}

	public class Body
	{
		// The managed body of each native one, for Geom.Body.
		internal static readonly Dictionary<IntPtr, Body> Bodies = new Dictionary<IntPtr, Body>();
		internal readonly IntPtr Handle;
		public readonly GeomCollection Geoms;

		public Body(World world)
		{
			Handle = Native.dBodyCreate(world.Handle);
			Bodies[Handle] = this;
			Geoms = new GeomCollection(this);
		}

		public bool Enabled
		{
			set
			{
				if (value)
					Native.dBodyEnable(Handle);
				else
					Native.dBodyDisable(Handle);
			}
		}

		public Vector3 Position
		{
			set { Native.dBodySetPosition(Handle, value.X, value.Y, value.Z); }
		}

		public void SetMass(Mass mass)
		{
			Native.dBodySetMass(Handle, mass.Data);
		}

		public void AddForce(Vector3 force)
		{
			Native.dBodyAddForce(Handle, force.X, force.Y, force.Z);
		}

		public bool IsConnectedTo(Body other)
		{
			return Native.dAreConnected(Handle, other.Handle) != 0;
		}
	}

	// The geoms of a body: adding one attaches it to the body.
	public class GeomCollection
	{
		readonly Body body;

		internal GeomCollection(Body body)
		{
			this.body = body;
		}

		public void Add(Geom geom)
		{
			Native.dGeomSetBody(geom.Handle, body.Handle);
		}
	}

	// A dMass: the mass, the centre of gravity (a dVector3) and the inertia (a dMatrix3), 17 doubles.
	public class Mass
	{
		internal readonly double[] Data = new double[17];

		public void SetBox(double density, double lx, double ly, double lz)
		{
			Native.dMassSetBox(Data, density, lx, ly, lz);
		}

		public void Adjust(double newMass)
		{
			Native.dMassAdjust(Data, newMass);
		}
	}
}

// Stand-in for Managed DirectX 1.1 (math types): real D3DX arithmetic, row vectors (p * M), left-handed.
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.PrivateImplementationDetails;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vector3 operator *(Vector3 a, float s)
		{
			return new Vector3(a.X * s, a.Y * s, a.Z * s);
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// Scales this vector to length 1 in place.
		/// </summary>
		public void Normalize()
		{
			float l = Length();
			X /= l;
			Y /= l;
			Z /= l;
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float s)
		{
			return a + (b - a) * s;
		}

		/// <summary>
		/// Replaces this point with (X, Y, Z, 1) * m divided by its w.
		/// </summary>
		public void TransformCoordinate(Matrix m)
		{
			float x = X * m.M11 + Y * m.M21 + Z * m.M31 + m.M41;
			float y = X * m.M12 + Y * m.M22 + Z * m.M32 + m.M42;
			float z = X * m.M13 + Y * m.M23 + Z * m.M33 + m.M43;
			float w = X * m.M14 + Y * m.M24 + Z * m.M34 + m.M44;
			X = x / w;
			Y = y / w;
			Z = z / w;
		}

		/// <summary>
		/// Takes a screen point (pixels, depth between MinZ and MaxZ of the viewport) back into the
		/// space that world * view * projection started from.
		/// </summary>
		public static Vector3 Unproject(Vector3 v, object viewport, Matrix projection, Matrix view, Matrix world)
		{
			Viewport vp = (Viewport)viewport;
			Vector3 r = new Vector3(
				(v.X - vp.X) * 2.0f / vp.Width - 1.0f,
				1.0f - (v.Y - vp.Y) * 2.0f / vp.Height,
				(v.Z - vp.MinZ) / (vp.MaxZ - vp.MinZ));
			r.TransformCoordinate(Matrix.Invert(world * view * projection));
			return r;
		}
	}

	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// Roll about Z first, then pitch about X, then yaw about Y.
		/// </summary>
		public static Quaternion RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			float sy = (float)Math.Sin(yaw / 2), cy = (float)Math.Cos(yaw / 2);
			float sp = (float)Math.Sin(pitch / 2), cp = (float)Math.Cos(pitch / 2);
			float sr = (float)Math.Sin(roll / 2), cr = (float)Math.Cos(roll / 2);
			return new Quaternion(
				cy * sp * cr + sy * cp * sr,
				sy * cp * cr - cy * sp * sr,
				cy * cp * sr - sy * sp * cr,
				cy * cp * cr + sy * sp * sr);
		}
	}

	public struct Plane
	{
		public float A;
		public float B;
		public float C;
		public float D;

		public Plane(float a, float b, float c, float d)
		{
			A = a;
			B = b;
			C = c;
			D = d;
		}

		public static Plane FromPointNormal(Vector3 point, Vector3 normal)
		{
			return new Plane(normal.X, normal.Y, normal.Z, -Vector3.Dot(point, normal));
		}

		/// <summary>
		/// Where the infinite line through v1 and v2 meets the plane; a zero vector when the line
		/// runs parallel to it.
		/// </summary>
		public static Vector3 IntersectLine(Plane p, Vector3 v1, Vector3 v2)
		{
			Vector3 n = new Vector3(p.A, p.B, p.C);
			Vector3 dir = v2 - v1;
			float along = Vector3.Dot(n, dir);
			if(along == 0)
				return new Vector3();
			return v1 - dir * ((Vector3.Dot(n, v1) + p.D) / along);
		}
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Zero
		{
			get { return new Matrix(); }
		}

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1;
				return m;
			}
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			float[,] x = MatrixCells.Get(a), y = MatrixCells.Get(b), r = new float[4, 4];
			for(int i = 0; i < 4; i++)
				for(int j = 0; j < 4; j++)
					for(int k = 0; k < 4; k++)
						r[i, j] += x[i, k] * y[k, j];
			return MatrixCells.Make(r);
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			return a * b;
		}

		public static Matrix Translation(Vector3 v)
		{
			Matrix m = Identity;
			m.M41 = v.X;
			m.M42 = v.Y;
			m.M43 = v.Z;
			return m;
		}

		public static Matrix RotationY(float angle)
		{
			float s = (float)Math.Sin(angle), c = (float)Math.Cos(angle);
			Matrix m = Identity;
			m.M11 = c;
			m.M13 = -s;
			m.M31 = s;
			m.M33 = c;
			return m;
		}

		public static Matrix RotationQuaternion(Quaternion q)
		{
			Matrix m = Identity;
			m.M11 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
			m.M12 = 2 * (q.X * q.Y + q.Z * q.W);
			m.M13 = 2 * (q.X * q.Z - q.Y * q.W);
			m.M21 = 2 * (q.X * q.Y - q.Z * q.W);
			m.M22 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
			m.M23 = 2 * (q.Y * q.Z + q.X * q.W);
			m.M31 = 2 * (q.X * q.Z + q.Y * q.W);
			m.M32 = 2 * (q.Y * q.Z - q.X * q.W);
			m.M33 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
			return m;
		}

		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
		{
			float ys = 1.0f / (float)Math.Tan(fieldOfViewY / 2);
			Matrix m = new Matrix();
			m.M11 = ys / aspectRatio;
			m.M22 = ys;
			m.M33 = zfar / (zfar - znear);
			m.M34 = 1;
			m.M43 = -znear * zfar / (zfar - znear);
			return m;
		}

		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
		{
			Vector3 z = at - eye;
			z.Normalize();
			Vector3 x = Vector3.Cross(up, z);
			x.Normalize();
			Vector3 y = Vector3.Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
			m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
			m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
			m.M41 = -Vector3.Dot(x, eye);
			m.M42 = -Vector3.Dot(y, eye);
			m.M43 = -Vector3.Dot(z, eye);
			return m;
		}

		/// <summary>
		/// Gauss-Jordan elimination with partial pivoting; a singular matrix gives non-finite cells.
		/// </summary>
		public static Matrix Invert(Matrix source)
		{
			float[,] a = MatrixCells.Get(source), r = MatrixCells.Get(Identity);
			for(int c = 0; c < 4; c++)
			{
				int p = c;
				for(int i = c + 1; i < 4; i++)
					if(Math.Abs(a[i, c]) > Math.Abs(a[p, c]))
						p = i;
				for(int j = 0; j < 4; j++)
				{
					float t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
					t = r[c, j]; r[c, j] = r[p, j]; r[p, j] = t;
				}
				float d = a[c, c];
				for(int j = 0; j < 4; j++)
				{
					a[c, j] /= d;
					r[c, j] /= d;
				}
				for(int i = 0; i < 4; i++)
				{
					if(i == c)
						continue;
					float f = a[i, c];
					for(int j = 0; j < 4; j++)
					{
						a[i, j] -= f * a[c, j];
						r[i, j] -= f * r[c, j];
					}
				}
			}
			return MatrixCells.Make(r);
		}

		/// <summary>
		/// Replaces this matrix with the rotation q.
		/// </summary>
		public void RotateQuaternion(Quaternion q)
		{
			this = RotationQuaternion(q);
		}

		/// <summary>
		/// Replaces this matrix with the translation v.
		/// </summary>
		public void Translate(Vector3 v)
		{
			this = Translation(v);
		}

		/// <summary>
		/// Replaces this matrix with roll about Z, then pitch about X, then yaw about Y.
		/// </summary>
		public void RotateYawPitchRoll(float yaw, float pitch, float roll)
		{
			this = RotationQuaternion(Quaternion.RotationYawPitchRoll(yaw, pitch, roll));
		}
	}
}

namespace Microsoft.DirectX.PrivateImplementationDetails
{
	/// <summary>
	/// A matrix as a 4x4 array of cells, [row, column], for the loops of multiply and invert.
	/// </summary>
	internal static class MatrixCells
	{
		public static float[,] Get(Matrix m)
		{
			return new float[4, 4]
			{
				{ m.M11, m.M12, m.M13, m.M14 },
				{ m.M21, m.M22, m.M23, m.M24 },
				{ m.M31, m.M32, m.M33, m.M34 },
				{ m.M41, m.M42, m.M43, m.M44 },
			};
		}

		public static Matrix Make(float[,] c)
		{
			Matrix m = new Matrix();
			m.M11 = c[0, 0]; m.M12 = c[0, 1]; m.M13 = c[0, 2]; m.M14 = c[0, 3];
			m.M21 = c[1, 0]; m.M22 = c[1, 1]; m.M23 = c[1, 2]; m.M24 = c[1, 3];
			m.M31 = c[2, 0]; m.M32 = c[2, 1]; m.M33 = c[2, 2]; m.M34 = c[2, 3];
			m.M41 = c[3, 0]; m.M42 = c[3, 1]; m.M43 = c[3, 2]; m.M44 = c[3, 3];
			return m;
		}
	}
}

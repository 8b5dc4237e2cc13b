// Stand-in of Unity's Matrix4x4 for running Lorbetor off the engine.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
			m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
			m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
			m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
		}

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }
		public static Matrix4x4 identity
		{
			get { return new Matrix4x4(new Vector4(1, 0, 0, 0), new Vector4(0, 1, 0, 0), new Vector4(0, 0, 1, 0), new Vector4(0, 0, 0, 1)); }
		}

		public Vector4 GetColumn(int index) { return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]); }

		public Vector3 GetPosition() { return new Vector3(m03, m13, m23); }

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = new Vector3(new Vector3(m00, m10, m20).magnitude, new Vector3(m01, m11, m21).magnitude, new Vector3(m02, m12, m22).magnitude);
				if (determinant < 0f)
					s.x = -s.x;
				return s;
			}
		}

		public Quaternion rotation
		{
			get
			{
				Vector3 xAxis = new Vector3(m00, m10, m20).normalized;
				Vector3 yAxis = new Vector3(m01, m11, m21).normalized;
				Vector3 zAxis = new Vector3(m02, m12, m22).normalized;
				if (determinant < 0f)
					xAxis = -xAxis;
				return Quaternion.FromAxes(xAxis, yAxis, zAxis);
			}
		}

		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			Vector3 res;
			res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
			res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
			res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
			return res;
		}

		public Vector3 MultiplyVector(Vector3 vector)
		{
			Vector3 res;
			res.x = m00 * vector.x + m01 * vector.y + m02 * vector.z;
			res.y = m10 * vector.x + m11 * vector.y + m12 * vector.z;
			res.z = m20 * vector.x + m21 * vector.y + m22 * vector.z;
			return res;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 res = new Matrix4x4();
			for (int r = 0; r < 4; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
				}
			}
			return res;
		}

		public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
		{
			Vector4 res;
			res.x = lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w;
			res.y = lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w;
			res.z = lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w;
			res.w = lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w;
			return res;
		}

		/// <summary>
		/// Unity compares the four columns with Vector4's tolerant ==, so nearly equal matrices
		/// count as equal there. This stub requires all 16 elements to be exactly equal.
		/// </summary>
		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			for (int i = 0; i < 16; i++)
				if (lhs[i] != rhs[i])
					return false;
			return true;
		}
		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) { return !(lhs == rhs); }

		public float determinant
		{
			get
			{
				float s0 = m00 * m11 - m10 * m01;
				float s1 = m00 * m12 - m10 * m02;
				float s2 = m00 * m13 - m10 * m03;
				float s3 = m01 * m12 - m11 * m02;
				float s4 = m01 * m13 - m11 * m03;
				float s5 = m02 * m13 - m12 * m03;
				float c5 = m22 * m33 - m32 * m23;
				float c4 = m21 * m33 - m31 * m23;
				float c3 = m21 * m32 - m31 * m22;
				float c2 = m20 * m33 - m30 * m23;
				float c1 = m20 * m32 - m30 * m22;
				float c0 = m20 * m31 - m30 * m21;
				return s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
			}
		}

		public Matrix4x4 inverse
		{
			get
			{
				float s0 = m00 * m11 - m10 * m01;
				float s1 = m00 * m12 - m10 * m02;
				float s2 = m00 * m13 - m10 * m03;
				float s3 = m01 * m12 - m11 * m02;
				float s4 = m01 * m13 - m11 * m03;
				float s5 = m02 * m13 - m12 * m03;
				float c5 = m22 * m33 - m32 * m23;
				float c4 = m21 * m33 - m31 * m23;
				float c3 = m21 * m32 - m31 * m22;
				float c2 = m20 * m33 - m30 * m23;
				float c1 = m20 * m32 - m30 * m22;
				float c0 = m20 * m31 - m30 * m21;
				float det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
				if (det == 0f)
					return zero;
				float inv = 1f / det;
				Matrix4x4 r = new Matrix4x4();
				r.m00 = (m11 * c5 - m12 * c4 + m13 * c3) * inv;
				r.m01 = (-m01 * c5 + m02 * c4 - m03 * c3) * inv;
				r.m02 = (m31 * s5 - m32 * s4 + m33 * s3) * inv;
				r.m03 = (-m21 * s5 + m22 * s4 - m23 * s3) * inv;
				r.m10 = (-m10 * c5 + m12 * c2 - m13 * c1) * inv;
				r.m11 = (m00 * c5 - m02 * c2 + m03 * c1) * inv;
				r.m12 = (-m30 * s5 + m32 * s2 - m33 * s1) * inv;
				r.m13 = (m20 * s5 - m22 * s2 + m23 * s1) * inv;
				r.m20 = (m10 * c4 - m11 * c2 + m13 * c0) * inv;
				r.m21 = (-m00 * c4 + m01 * c2 - m03 * c0) * inv;
				r.m22 = (m30 * s4 - m31 * s2 + m33 * s0) * inv;
				r.m23 = (-m20 * s4 + m21 * s2 - m23 * s0) * inv;
				r.m30 = (-m10 * c3 + m11 * c1 - m12 * c0) * inv;
				r.m31 = (m00 * c3 - m01 * c1 + m02 * c0) * inv;
				r.m32 = (-m30 * s3 + m31 * s1 - m32 * s0) * inv;
				r.m33 = (m20 * s3 - m21 * s1 + m22 * s0) * inv;
				return r;
			}
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 xAxis = q * new Vector3(s.x, 0f, 0f), yAxis = q * new Vector3(0f, s.y, 0f), zAxis = q * new Vector3(0f, 0f, s.z);
			return new Matrix4x4(new Vector4(xAxis.x, xAxis.y, xAxis.z, 0f), new Vector4(yAxis.x, yAxis.y, yAxis.z, 0f), new Vector4(zAxis.x, zAxis.y, zAxis.z, 0f), new Vector4(pos.x, pos.y, pos.z, 1f));
		}

		/// <summary>
		/// Matrix that places an object at "from" with its forward axis toward "to".
		/// </summary>
		public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
		{
			Vector3 zAxis = (to - from).normalized;
			Vector3 xAxis = Vector3.Cross(up, zAxis).normalized;
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
			return new Matrix4x4(new Vector4(xAxis.x, xAxis.y, xAxis.z, 0f), new Vector4(yAxis.x, yAxis.y, yAxis.z, 0f), new Vector4(zAxis.x, zAxis.y, zAxis.z, 0f), new Vector4(from.x, from.y, from.z, 1f));
		}

		public override bool Equals(object other) { return other is Matrix4x4 m && Equals(m); }
		public bool Equals(Matrix4x4 other) { return this == other; }
		public override int GetHashCode()
		{
			return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
		}

		public override string ToString() { return ToString(null, null); }
		public string ToString(string format) { return ToString(format, null); }
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format))
				format = "F5";
			if (formatProvider == null)
				formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return string.Format("{0}\t{1}\t{2}\t{3}\n{4}\t{5}\t{6}\t{7}\n{8}\t{9}\t{10}\t{11}\n{12}\t{13}\t{14}\t{15}\n",
				m00.ToString(format, formatProvider), m01.ToString(format, formatProvider), m02.ToString(format, formatProvider), m03.ToString(format, formatProvider),
				m10.ToString(format, formatProvider), m11.ToString(format, formatProvider), m12.ToString(format, formatProvider), m13.ToString(format, formatProvider),
				m20.ToString(format, formatProvider), m21.ToString(format, formatProvider), m22.ToString(format, formatProvider), m23.ToString(format, formatProvider),
				m30.ToString(format, formatProvider), m31.ToString(format, formatProvider), m32.ToString(format, formatProvider), m33.ToString(format, formatProvider));
		}
	}
}

using ProtoBuf;

namespace DataModel
{
	/// <summary>
	/// A 4x4 matrix kept as sixteen floats, mRC for row R and column C; the member number is
	/// R*4 + C + 1. A new matrix is the identity, so diagonal elements left out of stored data
	/// read back as 1.
	/// </summary>
	[ProtoContract]
	public class SerializableMatrix
	{
		[ProtoMember(1)]
		public float m00;
		[ProtoMember(2)]
		public float m01;
		[ProtoMember(3)]
		public float m02;
		[ProtoMember(4)]
		public float m03;
		[ProtoMember(5)]
		public float m10;
		[ProtoMember(6)]
		public float m11;
		[ProtoMember(7)]
		public float m12;
		[ProtoMember(8)]
		public float m13;
		[ProtoMember(9)]
		public float m20;
		[ProtoMember(10)]
		public float m21;
		[ProtoMember(11)]
		public float m22;
		[ProtoMember(12)]
		public float m23;
		[ProtoMember(13)]
		public float m30;
		[ProtoMember(14)]
		public float m31;
		[ProtoMember(15)]
		public float m32;
		[ProtoMember(16)]
		public float m33;

		public SerializableMatrix()
		{
			m00 = 1f;
			m11 = 1f;
			m22 = 1f;
			m33 = 1f;
		}

		/// <summary>
		/// Copies the sixteen elements. other must be non-null.
		/// </summary>
		public SerializableMatrix(SerializableMatrix other)
			: this(other.m00, other.m01, other.m02, other.m03,
				   other.m10, other.m11, other.m12, other.m13,
				   other.m20, other.m21, other.m22, other.m23,
				   other.m30, other.m31, other.m32, other.m33)
		{
		}

		/// <summary>
		/// Takes the elements row by row: m00, m01, m02, m03, then m10 and so on.
		/// </summary>
		public SerializableMatrix(float e00, float e01, float e02, float e03,
								  float e10, float e11, float e12, float e13,
								  float e20, float e21, float e22, float e23,
								  float e30, float e31, float e32, float e33)
		{
			m00 = e00; m01 = e01; m02 = e02; m03 = e03;
			m10 = e10; m11 = e11; m12 = e12; m13 = e13;
			m20 = e20; m21 = e21; m22 = e22; m23 = e23;
			m30 = e30; m31 = e31; m32 = e32; m33 = e33;
		}

		public SerializableMatrix GetClone()
		{
			return new SerializableMatrix(this);
		}
	}
}

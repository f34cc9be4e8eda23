// Stand-in for the engine's UnityEngine.Random: a seedable xorshift128 generator, so one seed gives one sequence.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static int s_Seed;

		static Random()
		{
			InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode());
		}

		public static void InitState(int seed)
		{
			s_Seed = seed;
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		static uint NextUInt()
		{
			uint t = s0;
			t ^= t << 11;
			t ^= t >> 8;
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t;
			return s3;
		}

		// In [0, 1], both ends included.
		public static float value { get { return (NextUInt() & 0x7FFFFFu) / 8388607f; } }

		// Both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// The maximum is excluded; an empty range gives min.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max < min)
			{
				uint span2 = (uint)(min - max);
				return min - (int)(NextUInt() % span2);
			}
			uint span = (uint)(max - min);
			return min + (int)(NextUInt() % span);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 d = onUnitSphere;
				return d * (float)Math.Pow(value, 1.0 / 3.0);
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float a = Range(0f, Mathf.PI * 2f);
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, Mathf.PI * 2f);
				float r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
			}
		}
		public static Quaternion rotation
		{
			get
			{
				float u1 = value, u2 = Range(0f, Mathf.PI * 2f), u3 = Range(0f, Mathf.PI * 2f);
				float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
				return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
			}
		}
	}
}

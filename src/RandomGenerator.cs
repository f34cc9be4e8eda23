using System;

/// <summary>
/// The battle's random numbers. Its state (RandomManager) is kept with a saved battle, so a
/// resumed battle draws the same numbers it would have drawn.
/// </summary>
public class RandomGenerator
{
	/// <summary>
	/// xorshift128 state.
	/// </summary>
	[Serializable]
	public class RandomManager
	{
		public uint x;
		public uint y;
		public uint z;
		public uint w;

		public RandomManager() : this((uint)Environment.TickCount)
		{
		}

		public RandomManager(uint seed)
		{
			x = 123456789u ^ seed;
			y = 362436069u;
			z = 521288629u;
			w = 88675123u ^ (seed * 1812433253u + 1u);
			if ((x | y | z | w) == 0)
			{
				w = 1;
			}
		}

		public uint Next()
		{
			uint t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			w = (w ^ (w >> 19)) ^ (t ^ (t >> 8));
			return w;
		}

		/// <summary>
		/// 0 or more and less than 1.
		/// </summary>
		public double NextDouble()
		{
			return Next() / 4294967296.0;
		}
	}

	private static RandomManager sInstance = null;

	public static RandomManager RandomInstance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new RandomManager();
			}
			return sInstance;
		}
		set
		{
			sInstance = value;
		}
	}

	/// <summary>
	/// A new battle: the numbers start over from a new seed (the clock).
	/// </summary>
	public static void Initialize()
	{
		sInstance = new RandomManager();
	}

	/// <summary>
	/// A new battle with a given seed (the same seed draws the same numbers).
	/// </summary>
	public static void Initialize(uint seed)
	{
		sInstance = new RandomManager(seed);
	}

	/// <summary>
	/// min or more and less than max (min when max is not above it).
	/// </summary>
	public static int Range(int min, int max)
	{
		if (max <= min)
		{
			return min;
		}
		return min + (int)(RandomInstance.Next() % (uint)(max - min));
	}

	/// <summary>
	/// min to max, both included.
	/// </summary>
	public static float Range(float min, float max)
	{
		if (max <= min)
		{
			return min;
		}
		return min + (float)((max - min) * (RandomInstance.Next() / 4294967295.0));
	}

	/// <summary>
	/// min or more and less than max.
	/// </summary>
	public static float RangeEx(float min, float max)
	{
		if (max <= min)
		{
			return min;
		}
		float value = min + (float)((max - min) * RandomInstance.NextDouble());
		return (value < max) ? value : min;
	}
}

// Stand-in for the Unity engine's Random: a static generator backed by a System.Random; InitState makes it repeatable.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }

		// In [0, 1], both ends included as in the engine.
		public static float value => rng.Next(0x1000001) / 16777216f;

		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

		// Max is excluded; equal bounds give min; when min > max the result lies in (max, min], as in the engine.
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive) return (int)(minInclusive + NextUInt() % (uint)(maxExclusive - minInclusive));
			if (minInclusive > maxExclusive) return (int)(minInclusive - NextUInt() % (uint)(minInclusive - maxExclusive));
			return minInclusive;
		}

		static uint NextUInt() => (uint)rng.NextInt64(0, 0x100000000L);

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}

	}
}

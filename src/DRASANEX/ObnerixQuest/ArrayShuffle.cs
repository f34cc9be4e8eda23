namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Shuffles an array in place (Fisher-Yates) and returns it.
	/// </summary>
	public static class ArrayShuffle
	{
		public static T[] Shuffle<T>(this T[] array)
		{
			if (array == null)
			{
				return null;
			}
			for (int i = array.Length - 1; i > 0; --i)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T work = array[i];
				array[i] = array[j];
				array[j] = work;
			}
			return array;
		}
	}
}

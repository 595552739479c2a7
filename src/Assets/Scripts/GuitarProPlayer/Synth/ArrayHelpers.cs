/// <summary>
/// Searches in arrays sorted in increasing order.
/// </summary>
public static class ArrayHelpers
{
    // The last index whose value is at most the given one; -1 before the first.
    public static int FindPriorElementIndexInIncreasingArray(this float[] array, float value)
    {
        int index = System.Array.BinarySearch(array, value);
        return index >= 0 ? index : ~index - 1;
    }

    // The last index whose value is at most the given one (-1 before the first) and the index after it.
    public static void FindPriorAndNextElementsInIncreasingArray(float[] array, float value, out int prior, out int next)
    {
        prior = array.FindPriorElementIndexInIncreasingArray(value);
        next = prior + 1;
    }
}

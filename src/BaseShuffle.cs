/*
 * Extension methods that shuffle a List or an array in place, with every call sharing one Random
 * instance.
 */
using System;
using System.Collections.Generic;

public static class BaseShuffle
{
    private static System.Random m_random = new System.Random();

    public static void ShuffleList<T>(this List<T> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Fisher–Yates shuffle: the upper bound of Next is exclusive, so slot i swaps with a
            // random slot from i to the end, which may be itself.
            int index = m_random.Next(i, list.Count);
            T temp = list[index];
            list[index] = list[i];
            list[i] = temp;
        }
    }

    public static void ShuffleArray<T>(this T[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            int index = m_random.Next(i, list.Length);
            T temp = list[index];
            list[index] = list[i];
            list[i] = temp;
        }
    }
}

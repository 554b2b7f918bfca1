/*
 * Small numeric helpers: a float compare with tolerance, a long clamp, an in-place list shuffle, a
 * swap by reference, and a point-in-triangle test that uses barycentric coordinates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MathUtility {


    /// <summary>
    /// The comparison is strict, so a difference exactly equal to epsilon is not treated as
    /// approximately equal.
    /// </summary>
    public static bool Approximately(float a, float b, float epsilon = 0.001f)
    {
        return Mathf.Abs(a - b) < epsilon;
    }

    /// <summary>
    /// When min exceeds max, values below min return min and every other value returns max.
    /// </summary>
    public static long ClampLong(long value, long min, long max)
    {
        if (value < min)
        {
            return min;
        }
        if (value > max)
        {
            return max;
        }
        return value;
    }

    /// <summary>
    /// A Fisher–Yates shuffle: n walks down from Count−1, and slot n swaps with a random slot from
    /// 0 to n. The integer Random.Range excludes its upper bound, hence n + 1. Lists with 0 or 1
    /// items are left as they are.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T temp = lhs;
        lhs = rhs;
        rhs = temp;
    }


    public static bool CheckPointInTriangle(Vector3 point, Vector3 a, Vector3 b, Vector3 c)
    {
        // using the vertex of the triangle as the origin of the system
        var v0 = c - a;
        var v1 = b - a;
        var v2 = point - a;

        var d00 = Vector3.Dot(v0, v0);
        var d01 = Vector3.Dot(v0, v1);
        var d02 = Vector3.Dot(v0, v2);
        var d11 = Vector3.Dot(v1, v1);
        var d12 = Vector3.Dot(v1, v2);

        var denom = 1 / (d00 * d11 - d01 * d01);

        // u weights the edge a→c and v weights the edge a→b; the point is inside when u≥0, v≥0 and
        // u+v≤1, with edges counted as inside. For example, with a(0,0), b(1,0), c(0,1) and the
        // point (0.25,0.25): denom is 1, u is 0.25 and v is 0.25, so the sum is 0.5 and the test
        // returns true.
        var u = (d11 * d02 - d01 * d12) * denom;
        if (u < 0 || u > 1) // if u out of range, return directly
            return false;

        var v = (d00 * d12 - d01 * d02) * denom;
        if (v < 0 || v > 1) // if v out of range, return directly
            return false;

        return u + v <= 1;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-way lanes of the city, held as dot sequences so every vehicle follows the same
/// line, plus the junctions they meet at and the signals gating those junctions.
/// </summary>
[System.Serializable]
public class TrafficLane
{
    [Tooltip("Stable identifier, derived from the cells the lane runs through.")]
    public string id;

    [Tooltip("Ordered waypoints. Vehicles travel from the first to the last.")]
    public List<Vector3> dots = new List<Vector3>();

    [Tooltip("Cached arc length in metres.")]
    public float length;

    public int startJunction = -1;
    public int endJunction = -1;

    [Tooltip("Lanes a vehicle may continue into after the last dot.")]
    public int[] next = System.Array.Empty<int>();

    [Tooltip("0 when the lane approaches along X, 1 when it approaches along Z. Matches the junction signal axes.")]
    public int axis;

    // Cumulative arc length at each dot, so sampling a position is a search rather than
    // a second pass over the points. Recomputed by CacheArcLength, which is also what
    // keeps `length` and this table looking at the same geometry.
    internal float[] cumulative;

    public void CacheArcLength()
    {
        // Sized at least 1, so a lane with no dots still has a table; cumulative[0] stays 0 as the
        // arc length at the first dot.
        cumulative = new float[Mathf.Max(1, dots.Count)];
        length = 0f;
        for (int i = 1; i < dots.Count; i++)
        {
            length += Vector3.Distance(dots[i - 1], dots[i]);
            cumulative[i] = length;
        }
        // The floor applies to length only; the table can still hold zeros for coincident dots,
        // which Sample guards on its own.
        if (length < 0.001f) length = 0.001f; // never a divide-by-zero downstream
    }

    /// <summary>
    /// World position and unit heading at arc length <paramref name="s"/>, clamped to
    /// the ends. The heading is the direction of the segment the position sits on, so
    /// a corner turns a vehicle rather than snapping it.
    /// </summary>
    public Vector3 Sample(float s, out Vector3 direction)
    {
        if (dots.Count == 0) { direction = Vector3.forward; return Vector3.zero; }
        if (dots.Count == 1) { direction = Vector3.forward; return dots[0]; }
        // The table is rebuilt whenever its size no longer matches the dots, for example after
        // they were edited or deserialised.
        if (cumulative == null || cumulative.Length != dots.Count) CacheArcLength();

        s = Mathf.Clamp(s, 0f, length);
        int i = 1;
        while (i < dots.Count - 1 && cumulative[i] < s) i++;

        float segStart = cumulative[i - 1];
        // Dots at 0, 0 and 5 give a zero first segment; the floor keeps u finite.
        float segLen = Mathf.Max(0.0001f, cumulative[i] - segStart);
        float u = (s - segStart) / segLen;
        direction = (dots[i] - dots[i - 1]).normalized;
        return Vector3.Lerp(dots[i - 1], dots[i], u);
    }

    /// <summary>
    /// Arc length of the point on the lane nearest to <paramref name="point"/>, along
    /// with how far off the lane that point is, measured horizontally.
    /// </summary>
    public void ProjectOnto(Vector3 point, out float distance, out float lateral)
    {
        distance = 0f;
        // MaxValue means no segment matched; a lane with no dots reports distance 0 in that case.
        lateral = float.MaxValue;
        if (dots.Count == 0) return;
        if (dots.Count == 1) { lateral = (dots[0] - point).magnitude; return; }
        if (cumulative == null || cumulative.Length != dots.Count) CacheArcLength();

        for (int i = 1; i < dots.Count; i++)
        {
            Vector3 a = dots[i - 1];
            Vector3 ab = dots[i] - a;
            float abLen = ab.magnitude;
            if (abLen < 0.0001f) continue;

            // Clamped so the nearest point stays on the segment: from dots (0,0,0) to (10,0,0),
            // the point (12,0,3) gives t = 1 and a lateral distance of 3.
            float t = Mathf.Clamp01(Vector3.Dot(point - a, ab) / (abLen * abLen));
            Vector3 offset = a + ab * t - point;
            // Height is dropped so the lateral value measures ground distance only, while t still
            // uses full 3D geometry.
            offset.y = 0f;
            float d = offset.magnitude;
            if (d < lateral)
            {
                lateral = d;
                distance = cumulative[i - 1] + abLen * t;
            }
        }
    }
}

/// <summary>
/// Where lanes meet, and the signal, if any, that controls the junction.
/// </summary>
[System.Serializable]
public class TrafficJunction
{
    public string id;
    public Vector3 center;

    /// <summary>
    /// -1 also stands for no junction in the lane's start and end indices.
    /// </summary>
    [Tooltip("Index into CityTrafficNetwork.signals, or -1 for an uncontrolled junction.")]
    public int signal = -1;

    public int[] lanesEnding = System.Array.Empty<int>();
    public int[] lanesStarting = System.Array.Empty<int>();
}

/// <summary>One head in a signal — a renderer that can be re-tinted to show the phase.</summary>
[System.Serializable]
public class TrafficSignalLens
{
    public Renderer renderer;

    [Tooltip("0 when this head hangs over X traffic, 1 when it hangs over Z traffic.")]
    public int axis;
}

/// <summary>
/// A two-phase signal at one junction.
/// </summary>
[System.Serializable]
public class TrafficSignal
{
    public string id;
    public Vector3 center;
    public List<TrafficSignalLens> lenses = new List<TrafficSignalLens>();

    [Tooltip("Seconds into the cycle, so junctions are not all in step.")]
    public float offset;

    /// <summary>
    /// The other axis holds green during the opposite phase, per the two-phase design.
    /// </summary>
    [Tooltip("Axis (0 = X, 1 = Z) holding green during phase A.")]
    public int greenAxisA = 1;
}

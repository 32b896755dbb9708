using UnityEngine;

public partial class GamePlayManager
{
    /// <summary>
    /// Whether the segments a0-a1 and b0-b1 cross, their ends included, and where. Parallel
    /// segments never do.
    /// </summary>
    public static bool FindIntersectionBetweenVector(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, out Vector2 intersection)
    {
        intersection = Vector2.zero;
        Vector2 a = a1 - a0;
        Vector2 b = b1 - b0;
        float cross = a.x * b.y - a.y * b.x;
        if (Mathf.Abs(cross) < 1e-6f)
        {
            return false;
        }
        Vector2 d = b0 - a0;
        float t = (d.x * b.y - d.y * b.x) / cross;
        float u = (d.x * a.y - d.y * a.x) / cross;
        if (t < 0 || t > 1 || u < 0 || u > 1)
        {
            return false;
        }
        intersection = a0 + a * t;
        return true;
    }
}

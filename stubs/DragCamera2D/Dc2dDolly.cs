// Stand-in for Dc2dDolly (Drag Camera 2D package): a rail of waypoints; getPositionOnTrack gives the nearest point on it.
using UnityEngine;

public class Dc2dDolly : MonoBehaviour
{
    public Transform[] allWaypoints;

    /// <summary>The nearest point on the polyline through the waypoints; the position itself when there are none.</summary>
    public Vector3 getPositionOnTrack(Vector3 position)
    {
        if (allWaypoints == null || allWaypoints.Length == 0) return position;
        if (allWaypoints.Length == 1) return allWaypoints[0].position;
        Vector3 best = allWaypoints[0].position;
        float bestDistance = float.MaxValue;
        for (int i = 0; i + 1 < allWaypoints.Length; i++)
        {
            Vector3 a = allWaypoints[i].position, b = allWaypoints[i + 1].position;
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
            Vector3 point = a + ab * t;
            float distance = (position - point).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = point;
            }
        }
        return best;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills a ground piece's edge collider between its first and last points with segments of about
/// segLength; the slope angle (radians) changes by up to angleDelta with chance angleChangeChance
/// a segment and stays within ±angleRange/2. The end points stay put, so the joins made by Level hold.
/// </summary>
public class TerrainGenerator : MonoBehaviour {
    public float angleRange;
    public float angleDelta;
    public float segLength;
    public float angleChangeChance = 1;

    public void Init() {
        EdgeCollider2D edge = GetComponent<EdgeCollider2D>();
        Vector2[] old = edge.points;
        Vector2 first = old[0];
        Vector2 last = old[old.Length - 1];
        float maxSlope = Mathf.Tan(angleRange / 2);

        List<Vector2> points = new List<Vector2>();
        points.Add(first);
        Vector2 p = first;
        float angle = 0;
        // Each step keeps the last point within reach of the steepest allowed slope.
        while (last.x - p.x > segLength * 1.5f) {
            if (Random.Range(0f, 1f) < angleChangeChance)
                angle = Mathf.Clamp(angle + Random.Range(-angleDelta, angleDelta), -angleRange / 2, angleRange / 2);
            float dx = segLength * Mathf.Cos(angle);
            float rest = last.x - p.x - dx;
            float dy = Mathf.Clamp(dx * Mathf.Tan(angle), last.y - p.y - rest * maxSlope, last.y - p.y + rest * maxSlope);
            angle = Mathf.Atan2(dy, dx);
            p = new Vector2(p.x + dx, p.y + dy);
            points.Add(p);
        }
        points.Add(last);
        edge.points = points.ToArray();
    }
}

/*
 * Draws a ribbon trail behind the circle object by rebuilding a strip mesh every frame. Vertices
 * come in pairs: each frame the pairs shift one slot toward the tail, and older pairs are pulled
 * narrower. A new head pair is written at the circle whenever it moves. Start must run before
 * LateUpdate to allocate the arrays.
 */
using UnityEngine;

public class Trace : MonoBehaviour {
    int frameCounter;
    public GameObject circle;
    Vector3[] vertices;
    Vector2[] uvs;
    int[] triangles;
    int verticesCount = 1400;
    float zPos;
    Vector3 prevCirclePos;
    Vector3 circlePos;
    public Color32 color;
    public bool draw;
    public float width;
    float thinningCoef = -0.004f;

    public void Start() {
        draw = true;
        GetComponent<MeshRenderer>().enabled = true;
        thinningCoef = - 0.06f;
        vertices = new Vector3[verticesCount];
        uvs = new Vector2[verticesCount];
        // 1400 vertices make 700 pairs, joined by 699 quads of two triangles each, so 4194
        // indices.
        triangles = new int[(verticesCount/2 - 1) * 6];
        for (int i = 0; i < verticesCount/2 - 1; i++) {
            triangles[i * 6] = i * 2;
            triangles[i * 6 + 1] = i * 2 + 1;
            triangles[i * 6 + 2] = i * 2 + 3;
            triangles[i * 6 + 3] = i * 2;
            triangles[i * 6 + 4] = i * 2 + 3;
            triangles[i * 6 + 5] = i * 2 + 2;
        }
        for (int i = 0; i < verticesCount; i += 2) {
            // V starts as position along the strip; u is 1 on even and 0 on odd vertices, across
            // the ribbon.
            uvs[i] = new Vector2(1, (float)i / verticesCount);
            uvs[i + 1] = new Vector2(0, (float)i / verticesCount);
        }
    }

    private void LateUpdate() {
        Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;
        if (circle) circlePos = circle.transform.position;
        frameCounter++;
        mesh.Clear();
        int cnt = 0;
        // Walks pairs from tail to head, copying each pair one slot back so the trail scrolls by
        // one pair per frame; cnt counts pairs whose value changed.
        for (int i = verticesCount - 1; i >= 2; i -= 2) {
            if (vertices[i] != vertices[i - 2]) {
                cnt++;
                vertices[i] = vertices[i - 2];
                vertices[i - 1] = vertices[i - 3];
            }
            Vector3 center = (vertices[i] + vertices[i - 1]) / 2;
                // A zero vertex marks an unfilled slot, so both vertices snap to the circle and
                // form a zero-width segment.
                if (vertices[i] == Vector3.zero) {
                    vertices[i] = vertices[i - 1] = circlePos;
                } else {
                    thinningCoef = 0.02f;
                    // Moves the odd vertex 2% toward the pair's midpoint each frame, so older
                    // segments taper.
                    vertices[i] = new Vector3(vertices[i].x + (center.x - vertices[i].x) * thinningCoef, vertices[i].y + (center.y - vertices[i].y) * thinningCoef, zPos);
                }
        }
        // prevCirclePos changes only inside this block, so moves of 0.01 units or less add up
        // until they pass the threshold.
        if (!circle || Vector3.Distance(prevCirclePos, circlePos) > 0.01f || circle.GetComponent<Rigidbody2D>().isKinematic) {
            if (draw) {
                thinningCoef *= 0.99f;
                Vector2 direction = circlePos - prevCirclePos;
                // Perpendicular to the movement direction; the head pair spans width across it.
                Vector3 right = new Vector3(-direction.y, direction.x, 0);
                Vector3 rightNormalized = right.normalized;
                vertices[0] = new Vector3(circlePos.x, circlePos.y, zPos);
                vertices[1] = new Vector3(circlePos.x - rightNormalized.x * width, circlePos.y - rightNormalized.y * width, zPos);
                for (int i = 0; i < verticesCount; i += 2) {
                    // Spreads V over the moved pairs: with cnt 4, pair 2 (i=4) gets t 0.5, and
                    // pairs past cnt clamp to 1.
                    float t = (1.0f / Mathf.Max(cnt, 1)) * (i / 2.0f);
                    if (t > 1) t = 1;
                    uvs[i] = new Vector2(1, t);
                    uvs[i + 1] = new Vector2(0, t);
                }
            }
            prevCirclePos = circlePos;
        }
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
    }


    public void FadeIn() {
        // Tweens the material's alpha from 0 to 1 over 1.5 seconds; the tween is attached to the
        // circle's object.
        LeanTween.value(circle.gameObject, 0f, 1f, 1.5f).setOnUpdate(delegate (float val) {
            GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, val);
        });
    }


    public void FadeOut() {
        LeanTween.value(circle.gameObject, 1f, 0f, 0.7f).setOnUpdate(delegate (float val) {
            GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, val);
        });
    }

}

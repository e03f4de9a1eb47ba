/*
 * On Start, builds the piece's mesh from the edge collider's points as they are at that moment.
 * Each point gives a top vertex and a bottom vertex, and each segment gives two triangles.
 */
using UnityEngine;

/// <summary>
/// The visible ground: a strip from the edge collider's line down to a fixed depth below it.
/// </summary>
public class TerrainPiece : MonoBehaviour {
    const float depth = 10f;

    void Start() {
        Vector2[] line = GetComponent<EdgeCollider2D>().points;
        Vector3[] vertices = new Vector3[line.Length * 2];
        Vector2[] uv = new Vector2[line.Length * 2];
        int[] triangles = new int[(line.Length - 1) * 6];
        for (int i = 0; i < line.Length; i++) {
            vertices[i * 2] = new Vector3(line[i].x, line[i].y, 0);
            vertices[i * 2 + 1] = new Vector3(line[i].x, line[i].y - depth, 0);
            uv[i * 2] = new Vector2(line[i].x / depth, 1);
            uv[i * 2 + 1] = new Vector2(line[i].x / depth, 0);
            if (i + 1 < line.Length) {
                // For points i and i+1, the quad's corners are v and v+2 on top, with v+1 and v+3
                // below them. Two points give the triangles 0,2,1 and 1,2,3.
                int t = i * 6, v = i * 2;
                triangles[t] = v;
                triangles[t + 1] = v + 2;
                triangles[t + 2] = v + 1;
                triangles[t + 3] = v + 1;
                triangles[t + 4] = v + 2;
                triangles[t + 5] = v + 3;
            }
        }
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
    }
}

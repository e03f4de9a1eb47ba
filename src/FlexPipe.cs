/*
 * Rebuilds a tube mesh through the elements' circle colliders every frame that at least two
 * elements exist. Each element adds a ring of uvSegments + 1 vertices, sized by the scaled
 * collider radius and turned to face the direction from the previous element to the next. Each
 * ring is stitched to the ring before it. The first element is preceded by a rounded cap (an apex
 * plus two smaller rings) and the last is followed by a closing cap (two rings plus an apex). The
 * new mesh replaces the old shared mesh, which is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlexPipe : MonoBehaviour
{
    public List<CircleCollider2D> elements;
    bool stepDrawn;

    private void Awake()
    {
        // Makes sure the list exists so Update's Count check has something to read.
        if (elements == null)
        {
            elements = new List<CircleCollider2D>();
        }
    }

    void Start()
    {

    }

    void Update()
    {
        if (elements.Count > 1)
        {
            DrawMesh();
            stepDrawn = true;
        }
    }

    void DrawMesh()
    {
        int count = elements.Count;
        int uvSegments = 10;

        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tris = new List<int>();

        float rot;
        float prevRot = 0;
        float prevRadius = 0;

        // Converts to local space by translation only.
        Vector3 localShift = -transform.position;

        for (int i = 0; i < count; i++)
        {
            var element = elements[i];
            var t = element.transform;

            // The end elements use themselves as one neighbour, so the direction there comes from
            // one side only.
            Transform next = (i < count - 1) ? elements[i + 1].transform : t;
            Transform prev = (i > 0) ? elements[i - 1].transform : elements[0].transform;

            Vector2 dir = (next.position - prev.position);

            var pos = t.position;
            // Divides u along the tube; for example, 4 elements give 10 steps.
            int realPointsPerStep = elements.Count + 6;

            dir = dir.normalized;
            float radius = element.GetComponent<CircleCollider2D>().radius * t.localScale.x;



            rot = Mathf.Atan2(dir.y, dir.x) * 180 / Mathf.PI;

            if (i == 0)
            {
                prevRot = rot;
                prevRadius = radius;

                // The cap apex sits 1.2 radii behind the first element and is vertex 0.
                var end = pos - (Vector3)dir * radius * 1.2f;
                verts.Add(end + localShift);
                uvs.Add(new Vector2(0, 0.5f));

                for (int l = 0; l < 2; l++)
                {
                    // The start cap rings have radii 0.55r and 0.8r, placed 0.25r and 0.5r ahead
                    // of the apex.
                    float realCurRadius = radius * 0.55f + radius * 0.25f * l;
                    var realCurPos = end + (Vector3)dir * radius * 0.25f * (l + 1);

                    for (int j = 0; j <= uvSegments; j++)
                    {
                        // The ring starts at π. The extra vertex at j = uvSegments repeats the
                        // first position so the UV seam can wrap.
                        float angle = (2 * Mathf.PI / uvSegments) * j + Mathf.PI;

                        var startIndex = verts.Count;

                        // Offsets in the y-z plane, then turns about z, so the ring stands across
                        // the tube's direction with z as depth.
                        var displacement = new Vector3(0, Mathf.Cos(angle) * realCurRadius, Mathf.Sin(angle) * realCurRadius);
                        Quaternion quat = Quaternion.AngleAxis(rot, Vector3.forward);

                        verts.Add(quat * displacement + realCurPos + localShift);
                        uvs.Add(new Vector2(1.0f / realPointsPerStep * (l + 1), 1.0f / uvSegments * 2 * j));

                        if (j < uvSegments)
                        {
                            var n2 = startIndex + 1;

                            if (l == 0)
                            {
                                // Fans the first cap ring to the apex at index 0.
                                tris.AddRange(new int[] { startIndex, 0, n2 });
                            }
                            else
                            {
                                // Rings are uvSegments + 1 = 11 vertices apart, so subtracting 11
                                // finds the same j on the previous ring.
                                var n11 = startIndex - uvSegments - 1;
                                var n12 = n2 - uvSegments - 1;

                                tris.AddRange(new int[] { startIndex, n12, n2, startIndex, n11, n12 });
                            }
                        }
                    }
                }
            }

            float diff = RotationDiff(rot, prevRot);
            int divisors = Mathf.CeilToInt(Mathf.Abs(diff) / 10);

            divisors = Mathf.Max(1, divisors);

            // The later assignment leaves exactly one ring per element.
            divisors = 1;

            float angleSmall = (diff) / (divisors);
            float smallRadius = (radius - prevRadius) / (divisors);

            // The cap rings use u steps 1 and 2, so element i uses step i + 3. With 4 elements
            // this gives u from 0.3 to 0.6.
            float step = i + 3;
            float uvy = (1.0f / realPointsPerStep * step);

            for (int n = 0; n < divisors; n++)
            {
                float curRot = prevRot + angleSmall * (n + 1);
                float curRadius = prevRadius + smallRadius * (n + 1);

                for (int j = 0; j <= uvSegments; j++)
                {
                    float angle = (2 * Mathf.PI / uvSegments) * j + Mathf.PI;

                    var startIndex = verts.Count;

                    var displacement = new Vector3(0, Mathf.Cos(angle) * curRadius, Mathf.Sin(angle) * curRadius);
                    Quaternion quat = Quaternion.AngleAxis(curRot, Vector3.forward);

                    verts.Add(quat * displacement + pos + localShift);
                    uvs.Add(new Vector2((uvy), 1.0f / uvSegments * 2 * j));

                    if (j < uvSegments)
                    {
                        var n2 = startIndex + 1;
                        // For the first element, the previous ring is the second start cap ring.
                        var n11 = startIndex - uvSegments - 1;
                        var n12 = n2 - uvSegments - 1;

                        tris.AddRange(new int[] { startIndex, n12, n2, startIndex, n11, n12 });
                    }
                }
            }

            prevRot = rot;
            prevRadius = radius;

            //closing
            if (i == count - 1)
            {
                int num = 0;

                for (int l = 0; l < 2; l++)
                {
                    // The closing rings have radii 0.85r and 0.6r, placed 0.47r and 0.94r ahead of
                    // the last element.
                    float realCurRadius = radius * 0.85f - radius * 0.25f * l;
                    var realCurPos = pos + (Vector3)dir * radius * 0.47f * (l + 1);

                    for (int j = 0; j <= uvSegments; j++)
                    {
                        float angle = (2 * Mathf.PI / uvSegments) * j + Mathf.PI;

                        var startIndex = verts.Count;

                        var displacement = new Vector3(0, Mathf.Cos(angle) * realCurRadius, Mathf.Sin(angle) * realCurRadius);
                        Quaternion quat = Quaternion.AngleAxis(rot, Vector3.forward);

                        verts.Add(quat * displacement + realCurPos + localShift);

                        // Continues u after the last element: count + 3 and count + 4, before the
                        // apex at 1.
                        var divis = elements.Count + 3 + l;
                        uvs.Add(new Vector2(1.0f / realPointsPerStep * (divis), 1.0f / uvSegments * 2 * j));

                        if (j < uvSegments)
                        {
                            var n1 = startIndex + 1;
                            if (l == 1)
                            {
                                if (j == 0)
                                {
                                    // If the ring starts at S, verts.Count is S + 1 here, so num
                                    // is S + 11: the apex added right after this ring.
                                    num = verts.Count + uvSegments;
                                }

                                tris.AddRange(new int[] { startIndex, n1, num });

                            }
                            var n11 = startIndex - uvSegments - 1;
                            var n12 = n1 - uvSegments - 1;
                            tris.AddRange(new int[] { startIndex, n12, n1, startIndex, n11, n12 });
                        }
                    }


                    if (l == 1)
                    {
                        var end = pos + (Vector3)dir * radius * 1.2f;
                        verts.Add(end + localShift);
                        uvs.Add(new Vector2(1, 0.5f));
                    }
                }
            }
        }

        var mesh = new Mesh();
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.RecalculateNormals();

        // Destroys the previous frame's mesh so one mesh per frame does not pile up.
        Destroy(GetComponent<MeshFilter>().sharedMesh);

        GetComponent<MeshFilter>().sharedMesh = mesh;

    }

    /// <summary>
    /// Returns rotation1 - rotation2 wrapped once into about ±180. For example, 170 and -170 give
    /// 340, which becomes -20.
    /// </summary>
    public static float RotationDiff(float rotation1, float rotation2)
    {
        float a;

        if (rotation2 < 0)
        {

            a = rotation1 + Mathf.Abs(rotation2);

        }
        else
        {

            a = rotation1 - Mathf.Abs(rotation2);

        }

        if (a > 180)
        {

            a = -360 + a;

        }
        else if (a < -180)
        {

            a = 360 + a;

        }

        return a;

    }

}

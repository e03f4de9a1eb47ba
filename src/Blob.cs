/*
 * Builds and simulates a soft-body blob out of a ring of vertex prefabs. Awake spawns a heavier
 * centre vertex and circlesInBody rim vertices on a circle whose circumference is circlesInBody *
 * 0.11. Each rim vertex is held to the centre by a max-distance joint and a spring, and to its
 * neighbour by a max-distance joint. Each FixedUpdate measures the ring's area with the shoelace
 * formula, averages the rim velocities, and pushes every rim vertex outward with the pressure
 * force computed on the previous step. Collisions of any rim vertex reach OnCollideGround through
 * the vertex events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Blob : MonoBehaviour
{
    public BlobVertex blobVertex;
    public int circlesInBody;
    public List<BlobVertex> vertices;
    public BlobVertex centerVertex;
    public float area;
    public float radius;
    public float distanceBetweenCircles;
    public float perimeter;
    public float pressureDef;
    public Vector2 velocity;
    /// <summary>
    /// Eases toward pressureDef by 7% of the gap each physics step.
    /// </summary>
    float pressure;

    /// <summary>
    /// Outward push per rim vertex; computed at the end of FixedUpdate and applied during the next
    /// one, so it lags by one step.
    /// </summary>
    float force;

    float oldRot;
    public Color defColor;

    public int counter;
    public float width;
    public float height;
    /// <summary>
    /// Twice the signed area of the rim polygon from the shoelace sum, clamped to at least area /
    /// 2.
    /// </summary>
    public float a;
    public float groundTouchTime;

    public void Awake()
    {
        gameObject.AddComponent<AudioSource>();

        GetComponent<AudioSource>().rolloffMode = AudioRolloffMode.Linear;

        vertices = new List<BlobVertex>();

        distanceBetweenCircles = 0.11f;
        // Example: circlesInBody 20 gives perimeter 2.2, radius about 0.35 and area about 0.385.
        perimeter = distanceBetweenCircles * circlesInBody;
        radius = perimeter / Mathf.PI / 2;
        area = Mathf.Pow(radius, 2) * Mathf.PI;

        centerVertex = Instantiate(blobVertex, transform.position, Quaternion.identity, transform);
        centerVertex.GetComponent<Rigidbody2D>().fixedAngle = false;
        centerVertex.GetComponent<Rigidbody2D>().mass = 10;
        centerVertex.GetComponent<Rigidbody2D>().angularDrag = 0.5f;

        // Needs a sibling Hull with a PolygonCollider2D under the parent; rim vertices are set to
        // pass through it.
        PolygonCollider2D holeCollider = transform.parent.GetComponentInChildren<Hull>().GetComponent<PolygonCollider2D>();

        // The angle advances by 2π / circlesInBody; the 0.01 margin keeps rounding from adding a
        // final vertex at 2π on top of the first.
        for (float f = 0; f < Mathf.PI * 2 - 0.01f; f += 2 * Mathf.PI / circlesInBody)
        {
            BlobVertex lastVertex;
            // The first vertex has no predecessor; its link to the last vertex is made after the
            // loop.
            if (f == 0)
                lastVertex = null;
            else
                lastVertex = vertices[vertices.Count - 1];

            BlobVertex vert = Instantiate(blobVertex, new Vector3(Mathf.Cos(f) * radius + transform.position.x, Mathf.Sin(f) * radius + transform.position.y, transform.position.z), Quaternion.identity, transform);

            vertices.Add(vert);
            vert.CollisionEnter += OnCollideGround;
            vert.CollisionStay += OnCollideGround;

            Physics2D.IgnoreCollision(vert.GetComponent<CircleCollider2D>(), holeCollider);

            DistanceJoint2D joint = vert.gameObject.AddComponent<DistanceJoint2D>();
            joint.connectedBody = centerVertex.GetComponent<Rigidbody2D>();

            joint.autoConfigureDistance = false;
            joint.distance = 0.88f;
            // The distance that takes effect is radius * 1.01, because it is the later assignment.
            joint.distance = radius * 1.01f;

            Vector2 pos = new Vector2(Mathf.Cos(f), Mathf.Sin(f));

            // The centre-side anchor sits 30% of the radius out toward this vertex, so the limit
            // is measured from that offset point.
            joint.connectedAnchor = pos * radius * 0.3f;

            // Max-distance only: the vertex may move inward freely but cannot drift farther out;
            // makeHard and makeSoft flip this flag.
            joint.maxDistanceOnly = true;

            SpringJoint2D spring = vert.gameObject.AddComponent<SpringJoint2D>();

            spring.connectedBody = centerVertex.GetComponent<Rigidbody2D>();
            spring.autoConfigureConnectedAnchor = false;
            // The rest point is the vertex's spawn position in the centre's local space, with
            // distance 0, so the spring pulls the rim back to its starting shape as the centre
            // turns.
            spring.connectedAnchor = centerVertex.transform.InverseTransformPoint(vert.transform.position);
            spring.distance = 0;
            spring.frequency = 3;
            spring.dampingRatio = 0.9f;


            if (lastVertex)
                connectVertices(vert, lastVertex);
        }

        // Closes the ring between the last and the first vertex.
        connectVertices(vertices[0], vertices[vertices.Count - 1]);

        Destroy(GetComponent<MeshFilter>());
        Destroy(GetComponent<MeshRenderer>());
    }

    /// <summary>
    /// runAlphaPlus and runAlphaMinus alternate every 0.2 s: each cancels every pending invoke on
    /// this component, steps the RGB channels by 0.06 every 0.02 s (about ten steps) and schedules
    /// the other. Alpha is left unchanged.
    /// </summary>
    public void runAlphaPlus()
    {
        CancelInvoke();
        InvokeRepeating("AlphaPlus", 0.02f, 0.02f);
        Invoke("runAlphaMinus", 0.2f);
    }

    public void runAlphaMinus()
    {
        CancelInvoke();
        InvokeRepeating("AlphaMinus", 0.02f, 0.02f);
        Invoke("runAlphaPlus", 0.2f);
    }

    public void AlphaPlus()
    {
        float toNormalSpeed = 0.06f;
        
        var c = GetComponent<MeshRenderer>().material.color;
        GetComponent<MeshRenderer>().material.color = new Color(c.r + toNormalSpeed, c.g + toNormalSpeed, c.b + toNormalSpeed, c.a);
    }

    public void AlphaMinus()
    {
        float toNormalSpeed = -0.06f;

        var c = GetComponent<MeshRenderer>().material.color;
        GetComponent<MeshRenderer>().material.color = new Color(c.r + toNormalSpeed, c.g + toNormalSpeed, c.b + toNormalSpeed, c.a);
    }

    private void connectVertices(BlobVertex v1, BlobVertex v2)
    {
        DistanceJoint2D joint = v1.gameObject.AddComponent<DistanceJoint2D>();
        joint.connectedBody = v2.GetComponent<Rigidbody2D>();

        joint.distance = distanceBetweenCircles;
        joint.enableCollision = false;
        joint.maxDistanceOnly = true;
        joint.autoConfigureDistance = false;
    }

    /// <summary>
    /// With maxDistanceOnly off, the joint holds a fixed length and resists compression as well as
    /// stretching.
    /// </summary>
    public void makeHard()
    {
        foreach (var vert in vertices)
        {
            vert.gameObject.GetComponent<DistanceJoint2D>().maxDistanceOnly = false;
        }
    }

    public void makeSoft()
    {
        foreach (var vert in vertices)
        {
            vert.gameObject.GetComponent<DistanceJoint2D>().maxDistanceOnly = true;
        }
    }

    void FixedUpdate()
    {
        a = 0;
        velocity = Vector2.zero;
        Vector2 center = Vector2.zero;

        var minX = 9999f;
        var minY = 9999f;
        var maxX = -99990f;
        var maxY = -99990f;

        foreach (var vert in vertices)
        {
            // IndexOf scans the list, so this loop costs time quadratic in the vertex count.
            int vertIndex = vertices.IndexOf(vert);

            // Uses the neighbours two places away, wrapped around the ring. For example, with 20
            // vertices, vertex 0 uses 18 and 2.
            int i = vertIndex - 2;
            int j = vertIndex + 2;

            if (i < 0)
            {
                i += vertices.Count;
            }
            if (j > vertices.Count - 1)
            {
                j -= vertices.Count;
            }

            // Turns the chord from vertex j to vertex i by +90° and normalises it; for this
            // counter-clockwise ring the result points outward.
            var dir = new Vector2(-(vertices[i].transform.position.y - vertices[j].transform.position.y), vertices[i].transform.position.x - vertices[j].transform.position.x).normalized;

            vert.GetComponent<Rigidbody2D>().AddForce(new Vector2(dir.x * force, dir.y * force));

            int iP1 = vertIndex + 1;

            // Wraps the last index to 0, since Count - Count is 0.
            if (iP1 >= vertices.Count)
            {
                iP1 = vertices.Count - iP1;
            }

            Vector2 v = vert.transform.position;
            Vector2 w = vertices[iP1].transform.position;

            // Shoelace cross term; summed over the ring it gives twice the signed area, positive
            // for counter-clockwise order.
            a += v.x * w.y - w.x * v.y;

            velocity.x += vert.GetComponent<Rigidbody2D>().velocity.x;
            velocity.y += vert.GetComponent<Rigidbody2D>().velocity.y;

            float x = vert.transform.position.x;
            float y = vert.transform.position.y;
            center.x += x;
            center.y += y;

            if (minX > x)
                minX = x;
            if (minY > y)
                minY = y;
            if (maxX < x)
                maxX = x;
            if (maxY < y)
                maxY = y;
        }

        center /= vertices.Count;

        velocity.x /= vertices.Count;
        velocity.y /= vertices.Count;

        // The clamp caps force at 4 * pressure. At rest a is about 2 * area, so force is about
        // equal to pressure.
        if (a < area / 2)
            a = area / 2;

        pressure += (pressureDef - pressure) * 0.07f;
        force = Mathf.Abs(area / (a / 2) * pressure);
    }

    /// <summary>
    /// Applies the full force to every rim vertex (the centre vertex is not included), so the total
    /// push is the vertex count times force.
    /// </summary>
    public void AddForce(Vector2 force)
    {
        foreach (var vert in vertices)
        {
            vert.GetComponent<Rigidbody2D>().AddForce(force);
        }
    }

    /// <summary>
    /// Any contact by any rim vertex counts, whatever the other collider is.
    /// </summary>
    void OnCollideGround(Collision2D collision)
    {
        groundTouchTime = Time.time;
    }

}

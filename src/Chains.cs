/*
 * Builds a physical chain along the polyline formed by this object's children. For each pair of
 * consecutive points, makeChain fills the segment with link prefabs stretched so a whole number of
 * them fit, each hinged to the one before. linkBodyToConnect and linkNumber carry across segments,
 * so the joins and the alternating scale continue around corners. Init then pins the two ends to
 * whatever collider lies under the first and last point, and can make one link breakable.
 */
using System.Collections.Generic;
using UnityEngine;

public class Chains : MonoBehaviour
{
    public GameObject chainLinkPrefab;
    public float linkBreakForce = 1000000f;
    public float linkScale = 0.2f;
    /// <summary>
    /// Negative means every joint gets linkBreakForce; otherwise only the link at this index across
    /// all segments does.
    /// </summary>
    public int numberOfWeakLink = -1;
    public float linkGravityScale = 1f;

    Rigidbody2D linkBodyToConnect;
    int linkNumber = 0;
    GameObject originLink;

    Collider2D colliderUnderOrigin;
    Collider2D colliderUnderEnd;

    Vector2 originPosition;

    List<GameObject> links;

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Needs at least two child points and at least one resulting link, because the binding step
    /// uses the last link.
    /// </summary>
    public void Init()
    {
        int curNumber = 0;
        int lastNumber = transform.childCount - 1;

        // The end colliders are sampled before any link exists, so links cannot be found here.
        colliderUnderOrigin = Physics2D.OverlapPoint(transform.GetChild(0).position);
        colliderUnderEnd = Physics2D.OverlapPoint(transform.GetChild(lastNumber).position);

        links = new List<GameObject>();

        while (true)
        {
            if (lastNumber == curNumber)
            {
                break;
            }
            Vector2 origin = transform.GetChild(curNumber).position;
            Vector2 end = transform.GetChild(curNumber + 1).position;

            makeChain(origin, end);
            curNumber++;
        }

        // The last link's +x end binds to the end collider and the first link's -x end binds to
        // the origin collider.
        TryToBind(linkBodyToConnect.gameObject, colliderUnderEnd, 0.5f);
        TryToBind(originLink, colliderUnderOrigin, -0.5f);

        if (numberOfWeakLink >= 0)
            links[numberOfWeakLink].GetComponent<Joint2D>().breakForce = linkBreakForce;
    }

    private void makeChain(Vector2 origin, Vector2 end)
    {
        Vector2 vect = end - origin;
        float angle = Mathf.Atan2(vect.y, vect.x);

        float length = Vector2.Distance(origin, end);

        var sampleLink = Instantiate(chainLinkPrefab);

        // The link length comes from a temporary instance that is destroyed right after measuring.
        float xSize = sampleLink.GetComponent<BoxCollider2D>().bounds.size.x;
        Destroy(sampleLink);

        // Example: length 1.05 and xSize 0.2 give 5 links, interval 0.21 and stretch 1.05. A
        // segment shorter than one link gets none.
        int numberOfLinks = (int)(length / xSize);
        float interval = length / numberOfLinks;

        float scale = interval / xSize;

        // A half-interval offset places each link's centre in the middle of its slot.
        float x = interval / 2 * Mathf.Cos(angle);
        float y = interval / 2 * Mathf.Sin(angle);

        for (int i = 0; i < numberOfLinks; i++)
        {
            Vector2 pos = new Vector2(origin.x + i * interval * Mathf.Cos(angle) + x,
                                      origin.y + i * interval * Mathf.Sin(angle) + y);

            var linkObj = Instantiate(chainLinkPrefab, transform.parent);
            links.Add(linkObj);

            var link = linkObj.GetComponent<Rigidbody2D>();
            link.gravityScale = linkGravityScale;

            if (!originLink)
            {
                originLink = linkObj;
            }

            linkObj.name = "link";

            // Every odd link overall is halved in height, so the pattern alternates even across
            // segments.
            if (linkNumber % 2 != 0)
            {
                var size = linkObj.transform.localScale;
                linkObj.transform.localScale = new Vector3(size.x, size.y / 2, size.z);
            }

            var linkOriginalScale = linkObj.transform.localScale;
            linkObj.transform.localScale = new Vector3(linkOriginalScale.x * scale, linkOriginalScale.y, linkOriginalScale.z);

            link.position = pos;
            // Rigidbody2D rotation is in degrees, so the radian angle is converted.
            link.rotation = angle * 180 / Mathf.PI;

            if (linkBodyToConnect)
            {
                HingeJoint2D joint = linkObj.AddComponent<HingeJoint2D>();
                if (numberOfWeakLink < 0)
                    joint.breakForce = linkBreakForce;
                // This link's -0.5 end is hinged to the previous link's +0.5 end in their local
                // units.
                joint.anchor = new Vector2(-0.5f, 0);
                joint.autoConfigureConnectedAnchor = false;
                joint.connectedBody = linkBodyToConnect;
                joint.connectedAnchor = new Vector2(0.5f, 0);
            }

            // Clears any motion left over from being placed directly.
            link.velocity = Vector2.zero;
            link.angularVelocity = 0;
            linkBodyToConnect = link;

            linkNumber++;
        }
    }

    void TryToBind(GameObject obj, Collider2D colliderToConnect, float anchorOffset)
    {
        if (!colliderToConnect)
            return;

        HingeJoint2D joint = obj.AddComponent<HingeJoint2D>();
        joint.anchor = new Vector2(anchorOffset, 0);

        // With no attached rigidbody, the hinge has no connected body and holds to a fixed point
        // in the world.
        if (colliderToConnect.attachedRigidbody)
            joint.connectedBody = colliderToConnect.attachedRigidbody;
    }
}

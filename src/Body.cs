/*
 * Drives a rider ragdoll seated on a hull. While the hull is within 80° of upright, FixedUpdate
 * keeps the body's spring aimed at a point at defAngle from the body. After any stretch spent
 * tilted past that limit, it tweens the spring distance from the current gap down to zero. The
 * head's Die event starts a one-time collapse that detaches the limbs from the hull, removes the
 * holding joints and turns the rider into loose bodies.
 */
using UnityEngine;

public class Body : MonoBehaviour
{

    public GameObject hand;
    public GameObject foot;
    public GameObject head;
    public GameObject pedals;
    public GameObject hull;
    public GameObject knee;
    public GameObject shoulder;
    public GameObject leftLegMesh;

    SpringJoint2D spring;

    bool lockedSpring;
    bool dead;

    /// <summary>
    /// 0.4π radians, which is 72°.
    /// </summary>
    float defAngle = Mathf.PI * 0.4f;
    void Start()
    {
        spring = GetComponent<SpringJoint2D>();
        head.GetComponent<Head>().Die += Die;
    }

    void FixedUpdate()
    {
        // Requires a Hull under the grandparent. The spring test makes this branch stop once Die
        // has destroyed the spring.
        if (Mathf.Abs(LevelManager.RotationDiff(transform.parent.parent.GetComponentInChildren<Hull>().transform.eulerAngles.z, 0)) < 80 && spring)
        {
            var pos = new Vector3(Mathf.Cos(defAngle), Mathf.Sin(defAngle));
            spring.connectedAnchor = spring.connectedBody.transform.InverseTransformPoint(transform.position + pos * spring.anchor.magnitude);
            // lockedSpring is set on every tilted step, so the tween starts once per return to
            // upright.
            if (lockedSpring)
            {
                lockedSpring = false;

                var startDist = Vector2.Distance(transform.TransformPoint(spring.anchor), spring.connectedBody.transform.TransformPoint(spring.connectedAnchor));
                // Moves the spring distance from the measured gap to 0 over 0.9 s.
                LeanTween.value(gameObject, startDist, 0, 0.9f).setOnUpdate(
                (float val) => {
                    spring.distance = val;
                });
            }
        }
        else
        {
            lockedSpring = true;
        }

    }

    void Die(Collider2D collider)
    {
        // Guards against the event firing more than once.
        if (dead)
            return;

        dead = true;
        
        var hit = Instantiate(Resources.Load("Hit") as GameObject, head.transform);
        hit.transform.localPosition = Vector3.zero;

        // Removes only the first hinge that connects to the hull; any other hinges on the foot
        // stay.
        foreach (var leg in foot.GetComponents<HingeJoint2D>())
        {
            if (leg.connectedBody.gameObject == hull)
            {
                Destroy(leg);
                break;
            }
        }

        foreach (var arm in hand.GetComponents<HingeJoint2D>())
        {
            if (arm.connectedBody.gameObject == hull)
            {
                Destroy(arm);
                break;
            }
        }

       

        // Cancels the tween before the spring is destroyed, because its update callback writes
        // spring.distance.
        LeanTween.cancel(gameObject);
        Destroy(GetComponent<HingeJoint2D>());
        Destroy(GetComponent<SpringJoint2D>());
        
        Destroy(shoulder.GetComponent<SpringJoint2D>());

        var limits = knee.GetComponent<HingeJoint2D>().limits;
        // Lets the knee bend to -50 after death.
        limits.min = -50;
        knee.GetComponent<HingeJoint2D>().limits = limits;

        leftLegMesh.SetActive(true);

        foreach (Transform child in transform.parent)
        {
            // The foot keeps its layer; every other sibling moves to Default.
            if (child.gameObject != foot)
                child.gameObject.layer = LayerMask.NameToLayer("Default");

            var rb = child.GetComponent<Rigidbody2D>();
            if (rb)
            {
                rb.mass = 1;
                rb.drag = 0;
                rb.angularDrag = 0.1f;
            }

        }
    }

}

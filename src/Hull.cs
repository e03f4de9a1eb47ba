/*
 * Watches the vehicle body's physics. Each fixed step compares its speed with the previous step's
 * and, unless noVibro is set, triggers an iOS haptic impact of one of three strengths on a sharp
 * slowdown. Collisions with anything outside the Head layer stamp groundTouchTime and raise
 * Collide, both on entry and on every stay step. Die swaps the intact model for the broken one.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class Hull : MonoBehaviour {
    public delegate void CollisionHandler(Collision2D collision);
    public event CollisionHandler Collide;

    public GameObject intact, broken;

    public float groundTouchTime;

    void Start () {
		rBody = GetComponent<Rigidbody2D> ();
	}

    public void Die() {
        intact.SetActive(false);
        broken.SetActive(true);
    }

    float prevVel, prevAngVel;

    private Rigidbody2D rBody;
    void FixedUpdate()
    {
        // prevVel and prevAngVel below are updated even when vibration is off, so the comparison
        // is current once it is turned back on.
        if (!ObscuredPrefs.GetBool("noVibro"))
        {
            float velDiff = prevVel - rBody.velocity.magnitude;
            float angleVelDiff = Mathf.Abs(prevAngVel - rBody.angularVelocity);

            if (prevVel > 12)
            {
                // Thresholds are fractions of the previous speed; e.g. from 20 a drop to 13 (loss
                // 7 > 6) is heavy, to 15 (loss 5 > 4) medium, to 17 (loss 3 > 2) light.
                if (velDiff > prevVel * 0.3f)
                {
                    iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
                }
                else if (velDiff > prevVel * 0.2f)
                {
                    iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactMedium);
                }
                else if (velDiff > prevVel * 0.1f)
                {
                    iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
                }
            }
        }

        prevVel = rBody.velocity.magnitude;
        prevAngVel = rBody.angularVelocity;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.gameObject.layer != LayerMask.NameToLayer("Head"))
        {
            groundTouchTime = Time.time;
            if (Collide != null) Collide(collision);
        }
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.collider.gameObject.layer != LayerMask.NameToLayer("Head"))
        {
            groundTouchTime = Time.time;
            if (Collide != null) Collide(collision);
        }
    }
}

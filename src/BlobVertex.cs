/*
 * Attaches to each rim vertex and re-raises Unity's 2D collision enter, stay and exit callbacks as
 * C# events, so an owner such as Blob can listen to every vertex. The null checks let the
 * callbacks run when nothing is subscribed.
 */
using UnityEngine;

public class BlobVertex : MonoBehaviour
{
    public delegate void CollisionHandler(Collision2D collision);

    public event CollisionHandler CollisionEnter;
    public event CollisionHandler CollisionExit;
    public event CollisionHandler CollisionStay;

    GameObject ps;

    void Start()
    {
        // Sets a fixed inertia of 10 on each vertex body.
        GetComponent<Rigidbody2D>().inertia = 10;

        GetComponent<CircleCollider2D>().enabled = false;
        GetComponent<CircleCollider2D>().enabled = true;

    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (CollisionEnter != null)
        {
            CollisionEnter(collision);
        }

    }
    void OnCollisionStay2D(Collision2D collision)
    {
        if (CollisionStay != null)
        {
            CollisionStay(collision);
        }

    }

    void OnCollisionExit2D(Collision2D collision)
    {
        if (CollisionExit != null)
        {
            CollisionExit(collision);
        }

    }

}

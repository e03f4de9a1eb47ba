/*
 * Tracks which vertices of a soft-body wheel touch something in the current frame, forwards every
 * vertex collision through one event, and sprays child particle systems from the leftmost or
 * rightmost contact. Start subscribes to each vertex's enter and stay events. VertexCollisionEnter
 * keeps the extreme-x contacts per frame. The launch methods use those contacts only if they were
 * recorded this frame or the previous one.
 */
using UnityEngine;

public class Wheel : MonoBehaviour {

	// The delegate function called every time a wheel vertex collides.
	public delegate void CollisionHandler(Collision2D collision);
	/// <summary>
	/// Raised for both enter and stay collisions of every blob vertex.
	/// </summary>
	public event CollisionHandler Collide;
	// indicates if the wheel is touching the ground

	public bool touchesGround = false;

	void Start() {
		foreach (BlobVertex blobVertex in GetComponent<Blob>().vertices) {
			blobVertex.CollisionEnter += VertexCollisionEnter;
			blobVertex.CollisionStay += VertexCollisionStay;
		}
	}

	int lastFrameContactRegistered;
	Rigidbody2D wheelContactVertexLeft;
	Rigidbody2D wheelContactVertexRight;

	void VertexCollisionEnter(Collision2D collision) {
		// The first contact of a new frame clears the pair, so left and right only reflect
		// contacts from one frame.
		if(Time.frameCount > lastFrameContactRegistered) {
			wheelContactVertexRight = null;
			wheelContactVertexLeft = null;
			lastFrameContactRegistered = Time.frameCount;
		}

		Rigidbody2D contactVertex = collision.otherRigidbody;

		// Keeps the contact with the smallest x as left and the largest as right; a single contact
		// fills both, which the launch methods then reject.
		if(!wheelContactVertexLeft || wheelContactVertexLeft.position.x > contactVertex.position.x) {
			wheelContactVertexLeft = contactVertex;
		}

		if(!wheelContactVertexRight || wheelContactVertexRight.position.x < contactVertex.position.x) {
			wheelContactVertexRight = contactVertex;
		}

		Collide(collision);
	}

	void VertexCollisionStay(Collision2D collision) {
		Collide(collision);
	}

	void FixedUpdate() {

	}

	public void LaunchParticlesLeft() {
		// Requires contacts from this frame or the last, and two distinct vertices, so the contact
		// vector below has a direction.
		if(lastFrameContactRegistered < Time.frameCount-1 || wheelContactVertexLeft == null || wheelContactVertexRight == null || wheelContactVertexLeft == wheelContactVertexRight)
			return;

		Vector2 contactVector = wheelContactVertexLeft.position - wheelContactVertexRight.position;

		// Atan2(x, y) measures from the +y axis; a contact vector of (-1, 0) gives -90 + -90 =
		// -180 degrees.
		float particleAngle = -90f + Mathf.Atan2(contactVector.x, contactVector.y) * 180/Mathf.PI;
		Rigidbody2D centerVertex = GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>();

		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			ps.transform.position = new Vector3(wheelContactVertexLeft.transform.position.x, wheelContactVertexLeft.transform.position.y, ps.transform.position.z);
			ps.gameObject.SetActive(true);
			ps.transform.eulerAngles = new Vector3(particleAngle, 90, 0);
			ps.Play();

			ParticleSystem.MainModule main = ps.main;
			// Emission speed follows the center vertex's spin: at 500 degrees per second the speed
			// ranges from 10 to 25.
			main.startSpeed =new ParticleSystem.MinMaxCurve(Mathf.Abs(centerVertex.angularVelocity)/50, Mathf.Abs(centerVertex.angularVelocity)/20) ;
		}
	}

	public void LaunchParticlesRight() {
		if(lastFrameContactRegistered < Time.frameCount-1 || wheelContactVertexLeft == null || wheelContactVertexRight == null || wheelContactVertexLeft == wheelContactVertexRight)
			return;

		// The reversed vector turns the angle by 180 degrees relative to LaunchParticlesLeft, and
		// emission starts at the rightmost contact.
		Vector2 contactVector = wheelContactVertexRight.position - wheelContactVertexLeft.position;
		float particleAngle = -90f + Mathf.Atan2(contactVector.x, contactVector.y) * 180/Mathf.PI;

		Rigidbody2D centerVertex = GetComponent<Blob>().centerVertex.GetComponent<Rigidbody2D>();
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			ps.transform.position = new Vector3(wheelContactVertexRight.transform.position.x, wheelContactVertexRight.transform.position.y, ps.transform.position.z);
			ps.gameObject.SetActive(true);
			ps.transform.eulerAngles = new Vector3(particleAngle, 90, 0);
			ps.Play();

			ParticleSystem.MainModule main = ps.main;
			main.startSpeed = new ParticleSystem.MinMaxCurve(Mathf.Abs(centerVertex.angularVelocity)/50, Mathf.Abs(centerVertex.angularVelocity)/20) ;
		}
	}

	public void StopParticles() {
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			ps.Stop();
		}
	}

	/// <summary>
	/// Both branches equal rotation1 - rotation2, wrapped once toward [-180, 180]; 170 and -170
	/// give 340, which becomes -20.
	/// </summary>
	public float CountRotationDiff(float rotation1, float rotation2) {
		float rotationDifference;

		if(rotation2 < 0)
			rotationDifference = rotation1 + Mathf.Abs(rotation2);
		else
			rotationDifference = rotation1 - Mathf.Abs(rotation2);

		if(rotationDifference > 180f)
			rotationDifference = - 360 + rotationDifference;
		else if(rotationDifference < -180f)
			rotationDifference = 360 + rotationDifference;
		return rotationDifference;
	}
}

using UnityEngine;
using UnityEngine.Analytics;

public class ParticleDirector : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	  Rigidbody2D hullRigidbody = transform.parent.GetComponent<Rigidbody2D>();
	  if (hullRigidbody) {
	    // The 1000 factor puts the look target far along the parent's velocity, so the emitter
	    // faces the direction of travel.
	    transform.LookAt(hullRigidbody.transform.position + 1000 * (Vector3)hullRigidbody.velocity);
	  }
	}
}

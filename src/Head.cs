using UnityEngine;

/// <summary>
/// Raises Die and the vehicle's Offroader.Die when the head touches the ground layer.
/// </summary>
public class Head : MonoBehaviour {
	public delegate void DieHandler(Collider2D collider);
	public event DieHandler Die;

	void OnTriggerEnter2D(Collider2D collider) {
		int layer = collider.gameObject.layer;
		if (layer == LayerMask.NameToLayer("ground")) {
			if (Die != null) Die(collider);
			GetComponentInParent<Offroader>().Die();
		}
	}
}

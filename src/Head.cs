using UnityEngine;

/// <summary>
/// Exposes a Die event that the shown trigger handler does not raise.
/// </summary>
public class Head : MonoBehaviour {
	public delegate void DieHandler(Collider2D collider);
	public event DieHandler Die;

	void OnTriggerEnter2D(Collider2D collider) {
		int layer = collider.gameObject.layer;
	}
}

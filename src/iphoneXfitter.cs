/*
 * Does nothing: its only method, Awake, has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class iphoneXfitter : MonoBehaviour {
    void Awake () {
    }
}

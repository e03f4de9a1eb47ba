using UnityEngine;

public class ProgressBar : MonoBehaviour {
  public Transform car;
  public Transform carIcon;
  public float finishPos;
  // Use this for initialization
  void Start () {
    }
	
    // Update is called once per frame
    void Update () {
        // World x from 0 to finishPos maps onto 90% of the bar width, centred, so x = finishPos/2
        // lands at zero.
        float scale = 0.9f * GetComponent<RectTransform>().sizeDelta.x / finishPos;
        carIcon.transform.localPosition = new Vector3((car.position.x - finishPos / 2) * scale, carIcon.localPosition.y, carIcon.localPosition.z);
    }
}

/*
 * Makes the camera follow mainCharacter in FixedUpdate. Each step moves by 1/lag of the gap to the
 * target plus the offset, scaled by timeScale, and keeps z unchanged.
 */
using UnityEngine;



public class CameraManager : MonoBehaviour
{
    public GameObject mainCharacter;
    public bool follow;


    public float lagY;
    public float lagX;

    public float offsetX;
    public float offsetY;

    void Start()
    {
    }

    void FixedUpdate()
    {
        if (mainCharacter == null || !follow)
            return;

        // Example: with lagX 10 and a gap of 5, the camera moves 0.5 this step. The lag values are
        // divisors and must be nonzero.
        transform.position = new Vector3(transform.position.x + (mainCharacter.transform.position.x + offsetX - transform.position.x) / lagX * Time.timeScale,
            transform.position.y + (mainCharacter.transform.position.y + offsetY - transform.position.y) / lagY * Time.timeScale,
            transform.position.z);
    }
}

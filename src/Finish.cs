/*
 * Defines a component whose Start and Update do nothing.
 */
using UnityEngine;

public class Finish : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}

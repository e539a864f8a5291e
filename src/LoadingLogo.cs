/*
 * Spins the object around its negative forward axis at 360 degrees per second.
 */
using UnityEngine;

public class LoadingLogo : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(-Vector3.forward * Time.deltaTime * 360);
    }
}

/*
 * Sets headUnderwater when this object's trigger enters a collider tagged "water", and clears it
 * when it exits one.
 */
using UnityEngine;

public class HeadDetector : MonoBehaviour
{
    public bool headUnderwater;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("water"))
        {
            headUnderwater = true;
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("water"))
        {
            headUnderwater = false;
        }
    }
}

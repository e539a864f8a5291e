/*
 * Sends any collider tagged "Balle" that enters this trigger back to its spawn through its
 * BallReset component, if it has one.
 */
using UnityEngine;

public class ResetTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Balle"))
        {
            BallReset ballReset = other.GetComponent<BallReset>();
            if (ballReset != null)
            {
                ballReset.ResetBall();
            }
        }
    }
}

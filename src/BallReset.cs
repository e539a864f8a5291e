/*
 * Returns a ball to a spawn pose captured in Start, taken from pointDeSpawnFixe if assigned or
 * else from the object's own starting pose. ResetBall restores that pose and zeroes the Rigidbody
 * velocities. It also cancels any pending DeclencherReset on BalleCible and clears its shot flag,
 * so a timer scheduled before this reset cannot move the ball again.
 */
using UnityEngine;

public class BallReset : MonoBehaviour
{
    [Tooltip("Place un objet vide ici pour définir le point de spawn précis")]
    public Transform pointDeSpawnFixe;

    private Vector3 spawnPosition;
    private Quaternion spawnRotation;
    private Rigidbody rb;
    private BalleCible balleCible;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        balleCible = GetComponent<BalleCible>();

        if (pointDeSpawnFixe != null)
        {
            spawnPosition = pointDeSpawnFixe.position;
            spawnRotation = pointDeSpawnFixe.rotation;
        }
        else
        {
            spawnPosition = transform.position;
            spawnRotation = transform.rotation;
        }
    }

    public void ResetBall()
    {
        transform.position = spawnPosition;
        transform.rotation = spawnRotation;

        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        if (balleCible != null)
        {
            balleCible.CancelInvoke("DeclencherReset");
            balleCible.aEteTiree = false;
        }
    }
}

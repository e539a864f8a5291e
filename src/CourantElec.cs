using UnityEngine;

/// <summary>
/// Stuns the player on entry, drains health while the stun lasts, then pushes them back out.
/// </summary>
public class CourantElec : MonoBehaviour
{
    public float knockbackForce = 10f;

    private float timer;
    private bool shockRunning;

    public float timerLong;
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && !shockRunning)
        {
            StartCoroutine(ShockRoutine(other));

        }
    }
    /// <summary>
    /// TakeDamage(5) is called every frame; PlayerHealth's invincibility lets one hit land per
    /// invincibilityDuration. An entry while a stun runs starts no second one.
    /// </summary>
    System.Collections.IEnumerator ShockRoutine(Collider other)
    {

        shockRunning = true;
        other.GetComponentInParent<PlayerController>().playerCantMove = true;
        other.GetComponentInParent<PlayerController>().transform.root.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        timer = 0;
        while (timer < timerLong)
        {
            timer += Time.deltaTime;
            other.GetComponentInParent<PlayerHealth>().TakeDamage(5f);

            yield return null;
        }

        Rigidbody rb = other.GetComponentInParent<PlayerController>().transform.root.GetComponent<Rigidbody>();
        // Sets velocity directly along this object's back, so the push ignores the player's
        // facing.
        rb.linearVelocity = -rb.transform.forward * knockbackForce;

        other.GetComponentInParent<PlayerController>().playerCantMove = false; 
        shockRunning = false;
    }
    // Disabling the object stops the shock's coroutine: the next entry starts a new one.
    void OnDisable()
    {
        shockRunning = false;
    }
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("Exit");
            other.GetComponentInParent<PlayerController>().playerCantMove = false;
        }

    }
}

/*
 * A lethal electrified zone freezes a player who enters it and deals 1 damage per frame for
 * timerLong seconds, then sets their health to zero. shockRunning allows one shock at a time.
 * Leaving the trigger frees movement early, but the damage continues.
 */
using UnityEngine;
public class ZoneWaterElec : MonoBehaviour
{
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

    System.Collections.IEnumerator ShockRoutine(Collider other)
    {

        shockRunning = true;
        other.GetComponentInParent<PlayerController>().playerCantMove = true;
        other.GetComponentInParent<PlayerController>().transform.root.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
        timer = 0;
        while (timer < timerLong)
        {
            Debug.Log(timer);
            timer += Time.deltaTime;
            other.GetComponentInParent<PlayerHealth>().TakeDamage(1f);
            yield return null;
        }

        // Sets currentHealth directly instead of going through TakeDamage.
        other.GetComponentInParent<PlayerHealth>().currentHealth = 0f;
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
            other.GetComponentInParent<PlayerController>().playerCantMove = false;
        }

    }
}

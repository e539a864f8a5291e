/*
 * Makes any XP-tagged collider entering this trigger follow this object's root transform.
 */
using UnityEngine;

public class XPCollector : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("XP"))
        {
            other.GetComponent<XPOrb>().StartFollowing(transform.root);
        }
    }
}

/*
 * When touched by an object carrying a PlayerController, records its spawn slot in InvTemp and
 * destroys itself.
 */
using UnityEngine;

public class Composant : MonoBehaviour
{
    public int spawnIndex;

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponent<PlayerController>() != null) 
        {
            InvTemp.instance.ObjectGet(spawnIndex);
            Destroy(this.gameObject);
        }
    }
}

/*
 * Spawns a damageIndicator copy under this object at prefabTransform's position and rotation. It
 * then gives the copy the player's transform and the enemy's position, which, as a Vector3, is
 * copied and stays fixed after the hit.
 */
using UnityEngine;

public class IndicatorInstancier : MonoBehaviour
{
    public static IndicatorInstancier instance;
    
    public GameObject damageIndicator;
    public Transform prefabTransform;

    private void Start()
    {
        instance = this;
    }

    public void InstanciateIndicator(GameObject enemy, GameObject player)
    {
        // Créer l'instance sur le Canvas
        GameObject obj = Instantiate(damageIndicator, prefabTransform.position, prefabTransform.rotation, this.transform);
        obj.SetActive(true);
        obj.GetComponent<DamageIndicator>().damageLocation = enemy.transform.position;
        obj.GetComponent<DamageIndicator>().playerObject   = player.transform;
    }
}

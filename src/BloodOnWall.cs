/*
 * On start, has the BloodFXManager instance, when present, spawn death blood here.
 */
using UnityEngine;

public class BloodOnWall : MonoBehaviour
{
    void Start()
    {
        if (BloodFXManager.Instance != null)
        {
            BloodFXManager.Instance.SpawnDeathBlood(transform.position);
        }
    }

    void Update()
    {
        
    }
}

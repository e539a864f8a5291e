/*
 * At start, instantiates the prefab under this object at each spawn point whose InvTemp flag is
 * still true. Each copy's Composant is tagged with its slot index.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnComposent : MonoBehaviour
{
    public GameObject prefab;
    public Transform[] spawnPoints;
    
    List<GameObject> spawned = new List<GameObject>();

    void Start()
    {
        Spawn(InvTemp.instance.worldItemsStatus);
    }
   

    void Spawn(bool[] status)
    {
        // Loops over the flags, so spawnPoints needs at least as many entries as the array.
        for (int i = 0; i < status.Length; i++)
        {
            if (status[i] == true)
            {
                GameObject obj = Instantiate(prefab, spawnPoints[i].position, spawnPoints[i].rotation, transform);
                obj.GetComponent<Composant>().spawnIndex = i;
            }
        }
    }
}

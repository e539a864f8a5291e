/*
 * Holds one shared instance of the workshop inventory: collected spawn ids, a carried count, a
 * workshop count and per-slot flags for which world items still exist. Awake claims the instance,
 * Start loads saved state or defaults, and Update writes the state back every frame. Only nbAComp
 * and worldItemsStatus pass through InterData, so the id list and carried count start empty each
 * run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain serializable shape that JsonUtility writes and reads.
/// </summary>
[System.Serializable]
public class InterData
{
    public int nbAComp;
    public bool[] worldItemsStatus;
}

public class InvTemp : MonoBehaviour
{
    public static InvTemp instance { get; private set; }

    public List<int> itemsRecefied = new List<int>();
    public int nbComposant = 0;
    public int nbAComp = 0;
    public bool[] worldItemsStatus;

    private void Start()
    {
        SaveSystem.Load(transform.gameObject.GetComponent<InvTemp>());
    }
    
    public void InitializeFirstTime()
    {
        nbAComp = 0;
        // Three slots, all set true, so every world item spawns on the first run.
        worldItemsStatus = new bool[3];
        
        for (int i = 0; i < worldItemsStatus.Length; i++)
        {
            worldItemsStatus[i] = true;
        }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }
    
    public InterData ToData()
    {
        // The array is assigned by reference, not copied, so the data object shares later changes
        // to the flags.
        return new InterData
        {
            nbAComp = nbAComp,
            worldItemsStatus = worldItemsStatus
        };
    }
    
    public void FromData(InterData data)
    {
        nbAComp = data.nbAComp;
        worldItemsStatus = data.worldItemsStatus;
    }

    public void ObjectGet(int id)
    {
        itemsRecefied.Add(id);
        nbComposant += 1;
    }

    private void Update()
    {
        SaveSystem.Save(transform.gameObject.GetComponent<InvTemp>());
    }
}

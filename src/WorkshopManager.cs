/*
 * Keeps one scene instance reachable through a static property and destroys the whole GameObject
 * of any later duplicate. Gives access to the configured workshop zones, including a lookup by
 * GameObject name that returns the first match or null.
 */
using UnityEngine;

public class WorkshopManager : MonoBehaviour
{
    [SerializeField]
    private WorkshopZone[] workshopZones;
    
    private static WorkshopManager instance;
    
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
    }

    public static WorkshopManager Instance
    {
        get { return instance; }
    }

    public WorkshopZone[] GetWorkshopZones()
    {
        return workshopZones;
    }

    public WorkshopZone GetWorkshopZoneByName(string zoneName)
    {
        foreach (WorkshopZone zone in workshopZones)
        {
            if (zone.name == zoneName)
                return zone;
        }
        return null;
    }
}

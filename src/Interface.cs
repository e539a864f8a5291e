/*
 * Workshop panel that shows the counters kept in InvTemp every frame. Its buttons close the panel
 * and resume the player, test whether a composition is possible, and move one collected item into
 * the workshop count.
 */
using TMPro;
using UnityEngine;

public class Interface : MonoBehaviour
{
    [SerializeField]
    private TMP_Text objectText;
    
    [SerializeField]
    private TMP_Text composantText;
    
    [SerializeField]
    private PlayerController player;

    [SerializeField] 
    private Activate activateScript;
    
    void Update()
    {
        composantText.text = "Atelier comp : " + InvTemp.instance.nbAComp.ToString();
        objectText.text = "Nb Composant : " + InvTemp.instance.nbComposant.ToString() ;
        
   
    }

    public void Exit()
    {
        
        transform.gameObject.SetActive(false);
        player.ResumeActions();
        
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void Compose()
    {
        // Both branches only log: 3 or more workshop components reports success, fewer reports
        // failure.
        if (InvTemp.instance.nbAComp >= 3)
        {
            Debug.Log("Compose");
        }

        if (InvTemp.instance.nbAComp < 3)
        {
            Debug.Log("Impossible to Compose");
        }
        
    }

    public void Transfert()
    {
        
        
        // Takes the oldest collected id first and moves one unit from the carried count to the
        // workshop count.
        if (InvTemp.instance.itemsRecefied.Count > 0)
        {
            int id = InvTemp.instance.itemsRecefied[0];
            InvTemp.instance.nbAComp++;
            InvTemp.instance.nbComposant--;
            // Marking the slot false stops SpawnComposent from respawning it; an id past the
            // array's length would throw here.
            InvTemp.instance.worldItemsStatus[id] = false;
            InvTemp.instance.itemsRecefied.RemoveAt(0);
           
        }
        
        

    }
}

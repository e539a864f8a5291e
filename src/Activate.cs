/*
 * Opens an interface object when the player's root enters this trigger, freezing player movement
 * and freeing the cursor. A flag set on entry and cleared on exit, plus a countdown run down in
 * Update, keeps it from reopening until the player has left and the cooldown has run out.
 */
using UnityEngine;


public class Activate : MonoBehaviour
{
    [SerializeField] 
    private GameObject inter;
    [SerializeField]
    private PlayerController player;

    private bool isCol;
    
     [SerializeField]
     private float reactivationCooldown = 0.5f;
    private float cooldownTimer;
    
    private void OnTriggerEnter(Collider other)
    {
        // Checks the root's tag, so a collider on any child of the player counts.
        if (other.transform.root.CompareTag("Player") 
            && isCol == false 
            && cooldownTimer <= 0)
        {
            isCol = true;
            cooldownTimer = reactivationCooldown;
            inter.SetActive(true);

            player.playerCantMove = true;
            
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.transform.root.CompareTag("Player"))
        {
            isCol = false;
        }
    }
    
    void Update()
    {
        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
        }
    }
    
    /// <summary>
    /// Sets the flag rather than clearing it, so the trigger stays blocked until the player exits.
    /// </summary>
    public void ResetTriggerState()
    {
        isCol = true;
    }
    
}

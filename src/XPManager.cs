/*
 * Owns a pool of XP orbs, pulls nearby orbs toward the player and adds collected XP to the game
 * total. Awake fills the pool with inactive orbs parented to the manager. SpawnXP activates the
 * first inactive orb at a position and gives it a random upward impulse. Each frame, Update makes
 * every orb within radius on xpLayerMask follow the player. AddXP, called when an orb is
 * collected, raises GameManager's currentXP and refreshes the XP display.
 */
using System.Collections.Generic;
using UnityEngine;

public class XPManager : MonoBehaviour
{
    public static XPManager Instance;

    [Header("Settings")]
    public GameObject xpPrefab;
    /// <summary>
    /// Orbs are created only in Awake and the pool never grows, so SpawnXP does nothing while every
    /// orb is active.
    /// </summary>
    public int poolSize = 50;

    private List<GameObject> pool = new List<GameObject>();

   
    [Header("sphere test")]
    [SerializeField] float radius = 5f;
    [SerializeField] LayerMask xpLayerMask;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            for (int i = 0; i < poolSize; i++)
            {
                GameObject obj = Instantiate(xpPrefab);
                obj.transform.SetParent(this.transform);
                obj.SetActive(false);
                pool.Add(obj);
            }
        }
        else Destroy(gameObject);
    }

    public void SpawnXP(Vector3 position)
    {
        foreach (GameObject obj in pool)
        {
            if (!obj.activeInHierarchy)
            {
                CancelInvoke();

                // Unparented so the orb moves in world space; XPOrb puts it back under the manager
                // after it is disabled.
                obj.transform.SetParent(null);
                obj.transform.position = position;
                obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                obj.SetActive(true);

                // 3. Physique
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb)
                {
                    rb.isKinematic = false;
                    rb.linearVelocity = Vector3.zero;
                    // The impulse has a fixed upward part of 1 and random horizontal parts between
                    // -1 and 1 on X and Z.
                    rb.AddForce(new Vector3(UnityEngine.Random.Range(-1f, 1f), 1f, UnityEngine.Random.Range(-1f, 1f)), ForceMode.Impulse);
                }
                return;
            }
        }
    }
    void Update()
    {
        // Only colliders on xpLayerMask are found. StartFollowing returns early for orbs already
        // following, so hitting the same orb every frame changes nothing after the first call.
        Collider[] colliders = Physics.OverlapSphere(GameManager.Instance.playerController.transform.position, radius, xpLayerMask);
        foreach (Collider hit in colliders)
        {
            hit.GetComponent<XPOrb>().StartFollowing(GameManager.Instance.playerController.transform);
        }
    }
    public void AddXP(int amount)
    {
        GameManager.Instance.currentXP += amount;

        if (XPUIDisplay.Instance != null)
        {
            XPUIDisplay.Instance.UpdateDisplay(GameManager.Instance.currentXP, amount);
        }
    }
    private void OnDrawGizmos()
    {
    }
}

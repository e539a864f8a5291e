/*
 * Spawns a seeker bullet at firePoint and copies the active weapon's torch light under
 * cameraHolder. It gives the bullet its target, the Cinemachine brain, both torch objects and the
 * objects array, then deactivates every object in that array. The active weapon is found by
 * searching depth-first under this object's root for a child named "Weapons", then taking its
 * first child whose own active flag is set.
 */
using Ennemis;
using UnityEngine;
using Unity.Cinemachine;

public class SeekerBulletManager : MonoBehaviour
{
    
    [SerializeField] GameObject seekerBulletPrefab;
    [SerializeField] GameObject[] objects;
    [SerializeField] GameObject torchLight;
    [SerializeField] GameObject cameraHolder;
    [SerializeField] Transform firePoint;



    public void CreateSeekerBullet(Transform target, CinemachineBrain brain)
    {
        if (seekerBulletPrefab != null)
        {
            // The spawn rotation is firePoint's rotation turned a further 90 degrees about its
            // local X axis.
            GameObject bulletObj = Instantiate(seekerBulletPrefab, firePoint.position, firePoint.rotation * Quaternion.Euler(90, 0, 0));
            SeekerBullet seekerBullet = bulletObj.GetComponent<SeekerBullet>();
            GameObject torchCopy = null;
            Transform activeWeapon = FindActiveWeapon();
            Transform torchWeapon = activeWeapon.Find("Torche light/Center");        
            // Overwrites the inspector torchLight with the "Center" transform under the active
            // weapon's "Torche light" child.
            torchLight = torchWeapon.gameObject;
            
            if(torchLight != null)
            {
                torchCopy = Instantiate(torchLight, torchLight.transform.position, torchLight.transform.rotation);
                // The copy is reparented under cameraHolder, so it follows that object from then
                // on.
                torchCopy.transform.SetParent(cameraHolder.transform);
                torchCopy.SetActive(true);
            }
            seekerBullet.SetTarget(target);
            if (seekerBullet != null)
            {
                seekerBullet.objects = objects;
                seekerBullet.torchlight = torchLight;
                seekerBullet.torchCopy = torchCopy;
                seekerBullet.brain = brain;
                
                foreach (GameObject o in objects)
                {
                    // The bullet holds the same array reference, so it can reach these objects
                    // after they are hidden here.
                    o.SetActive(false);
                }
                
            }
        }
    }

    private Transform FindActiveWeapon()
    {
        //find weapon tranform in player root by name
        Transform weaponRoot = FindDeepChild(transform.root, "Weapons");
        if (weaponRoot == null) return null;



        //check weapon children to find the active one
        foreach (Transform weapon in weaponRoot)
        {
            // activeSelf reads only the weapon's own flag, not its parents', so the first child
            // with that flag set is returned.
            if (weapon.gameObject.activeSelf)
            {
                return weapon;
            }
        }
        return null;
    }
    /// <summary>
    /// Searches in pre-order: each child's name is checked before its descendants, and the first
    /// match in that order is returned.
    /// </summary>
    private Transform FindDeepChild(Transform parent, string childName)
    {
        foreach (Transform child in parent)
        {
            if (child.name == childName)
                return child;


            Transform found = FindDeepChild(child, childName);
            if (found != null)
                return found;
        }

        return null;
    }
}

/*
 * Holds an inspector-assigned sprite and inventory and has an empty per-frame update.
 */
using UnityEngine;

public class DebugCreateWeapon : MonoBehaviour
{
    [SerializeField] Sprite sprite;
    [SerializeField] Inventory inventory;


    void Update()
    {
    }
}

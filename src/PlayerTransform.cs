/*
 * Exposes the player's world position to other scripts through a static instance set in Start.
 */
using UnityEngine;

public class PlayerTransform : MonoBehaviour
{
    public static PlayerTransform instance;
    
    void Start()
    {
        instance = this;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}

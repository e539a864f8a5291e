/*
 * Keeps a reference to an active FlashLight, searching the scene again whenever the current one is
 * missing or inactive.
 */
using Unity.Cinemachine;
using UnityEngine;

public class ScriptQuiRecup : MonoBehaviour
{
    public FlashLight flashLight;

    void Start()
    {
    }

    void Update()
    {
        if (flashLight == null || !flashLight.gameObject.activeInHierarchy)
        {
            flashLight = FindFirstObjectByType<FlashLight>();
        }
    }
}

/*
 * Flips the active state of every object in objects whenever a collider enters or leaves this
 * trigger, so an enter followed by an exit restores the original state.
 */
using UnityEngine;


public class SwitchFog : MonoBehaviour
{

    public GameObject[] objects;

    private void Start()
        {
            
        }


    private void OnTriggerEnter(Collider other)
    {
            foreach (GameObject obj in objects)
            {
                obj.SetActive(!(obj.activeSelf));
            }
    }
        private void OnTriggerExit(Collider other)
    {
            foreach (GameObject obj in objects)
            {
                obj.SetActive(!(obj.activeSelf));
            }
    }
    void Update()
    {
        
    }
}

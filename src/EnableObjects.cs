/*
 * At Start, activates every object in objetActiver if GameManager reports the tutorial as
 * finished; otherwise it leaves them as they are.
 */
using UnityEngine;


public class EnableObjects : MonoBehaviour

{
    public GameObject[] objetActiver;
    void Start()
    {
        if (GameManager.Instance.finishedTuto)
        {
            EnableObject();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

        private void EnableObject()
        {
        foreach (GameObject obj in objetActiver)
            {
                obj.SetActive(true);
            }
    }
}

/*
 * Saves the shared InvTemp state through SaveSystem every interval seconds for as long as this
 * coroutine runs.
 */
using System.Collections;
using UnityEngine;

public class AutoSave : MonoBehaviour
{
    public float interval = 30f; 
    
    void Start()
    {
        StartCoroutine(AutoSaveRoutine());
    }

    private IEnumerator AutoSaveRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(interval);
            SaveSystem.Save(InvTemp.instance);
        }
    }
}

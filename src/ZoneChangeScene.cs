/*
 * On player contact, records the current scene in GameManager.previousScene and asks
 * LoadingManager to load sceneToLoad. Going from "Merge" to "Zone Prof" also marks the tutorial
 * finished.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ZoneChangeScene : MonoBehaviour
{
    [SerializeField] string sceneToLoad;


    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            string currentSceneName = SceneManager.GetActiveScene().name;
            if (sceneToLoad == "Zone Prof" && currentSceneName == "Merge")
            {
                GameManager.Instance.finishedTuto = true;
            }

            GameManager.Instance.previousScene = currentSceneName;
            LoadingManager.Instance.LoadScene(sceneToLoad);
        }
    }
}

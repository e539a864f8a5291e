using UnityEngine;
using UnityEngine.SceneManagement;

public class ZoneChangeScene : MonoBehaviour
{
    [SerializeField] string sceneToLoad;


    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            string sceneName = SceneManager.GetActiveScene().name;
            // Going from Merge to Zone Prof marks the tutorial as finished.
            if (sceneToLoad == "Zone Prof" && sceneName == "Merge")
            {
                GameManager.Instance.finishedTuto = true;
            }

            // Recorded even when a load is already running and the call below is ignored.
            GameManager.Instance.previousScene = sceneName;
            LoadingManager.Instance.LoadScene(sceneToLoad);
        }
    }
}

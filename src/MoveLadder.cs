/*
 * Raises the ladder to a fixed world height at Start and can lower it back over two seconds.
 * MoveUp records the current height as originalY before moving, so MoveDown returns the ladder to
 * where it began. During the descent a Cinemachine camera is enabled and the player UI is hidden,
 * and both are restored at the end.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.UI;
public class MoveLadder : MonoBehaviour
{
    public static MoveLadder Instance { get; private set; }
    [SerializeField] CinemachineCamera cam;
    [SerializeField] RawImage playerUI;
    private float originalY;

    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        MoveUp();
    }
    public void MoveUp()
    {
       
        originalY = transform.position.y;
        MoveToWorldY(8.078f);
    }
    public void MoveDown()
    {
        cam.enabled = true;
        playerUI.enabled = false;
        PlayerUI.instance.HideUIElements();
        StartCoroutine(MoveDownCoroutine());
    }

    System.Collections.IEnumerator MoveDownCoroutine()
    {
        float startY = transform.position.y;
        float duration = 2f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            // t passes 1 on the last frame; Lerp clamps it, and the ladder is then set exactly to
            // originalY.
            float newY = Mathf.Lerp(startY, originalY, t);
            MoveToWorldY(newY);
            yield return null;
        }

        MoveToWorldY(originalY);
        cam.enabled = false;
        playerUI.enabled = true;
        PlayerUI.instance.ShowUIElements();
    }

    void MoveToWorldY(float targetWorldY)
    {
        float deltaY = targetWorldY - transform.position.y;
        // Moves along the ladder's own up axis so a tilted ladder slides along itself, e.g. with
        // up.y = 0.5 a rise of 1 needs 2 units of local travel; if that axis is nearly horizontal,
        // y is set directly.
        if (Mathf.Abs(transform.up.y) > 0.0001f)
        {
            float translateUp = deltaY / transform.up.y;
            transform.Translate(0f, translateUp, 0f, Space.Self);
        }
        else
        {
            Vector3 p = transform.position;
            p.y = targetWorldY;
            transform.position = p;
        }
    }
}

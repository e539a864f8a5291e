/*
 * Moves the watch between its rest pose and a zoomed pose when the SkillTree action triggers and
 * no move is running. The move eases the local position over speed seconds. Zooming out unlocks
 * the menu through IMenu before moving, and zooming in locks it only after arrival. SetStartPos
 * cancels any move, snaps back and unlocks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class ZoomWatch : MonoBehaviour
{
    [Header("Position Settings")]
    [SerializeField] Vector3 zoomedPosition = new Vector3(0.178f, -0.019f, 0.453f);

    InputAction toggleSkillTree;
    Vector3 startPosition;

    [Header("Animation")]
    public float speed = 0.3f;

    /// <summary>
    /// These static flags are shared by every ZoomWatch, so a move in one blocks toggles in all.
    /// </summary>
    public static bool isZoomed = false;
    Coroutine moveCoroutine;
    [SerializeField] Transform watch;
    [SerializeField] public GameObject manager;
    [SerializeField] public GameObject descriptionBox;

    public static bool isManagerActive = false;
    public static bool isMoving = false;
    void Start()
    {
        toggleSkillTree = InputSystem.actions.FindAction("SkillTree");
        // The rest pose is whatever local position the watch has at Start.
        startPosition = watch.transform.localPosition;
    }

    void Update()
    {
        if (toggleSkillTree.triggered && !isMoving)
        {
            ToggleWatch();
        }
    }
    void ToggleWatch()
    {
        isZoomed = !isZoomed;
        // The zoom state flips before the move starts, so a toggle cut short by SetStartPos is
        // reset to false there.
        Vector3 targetPos = isZoomed ? zoomedPosition : startPosition;
        if (descriptionBox)
        {
            descriptionBox.SetActive(false);
        }

        // The handle is kept so SetStartPos can stop this move.
        moveCoroutine = StartCoroutine(SmoothMove(targetPos));
    }

    IEnumerator SmoothMove(Vector3 target)
    {
        isMoving = true;
        float time = 0;
        Vector3 initialPos = watch.transform.localPosition;
        // Unlocking happens before the move. The move runs on unscaled time because the raised
        // watch or a locked menu sets timeScale to 0, and scaled time would never advance it.
        if(target == startPosition && manager != null)
        {
            manager.GetComponent<IMenu>().ToggleMenu(false);
        }
        // If speed is 0 or less, the loop is skipped and the watch snaps straight to the target.
        while (time < speed)
        {
            // With speed 0.3 at 60 fps, this takes about 18 frames. The last fraction stays below
            // 1, so the final assignment after the loop puts the watch exactly on the target.
            watch.transform.localPosition = Vector3.Lerp(initialPos, target, time / speed);
            time += Time.unscaledDeltaTime;
            yield return null;
        }

        isMoving = false;
        watch.transform.localPosition = target;
        if(target == zoomedPosition && manager != null)
        {
            manager.GetComponent<IMenu>().ToggleMenu(true);
        }
    }



    public void SetStartPos()
    {
        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }

        // Stopping the coroutine skips its end, so isMoving has to be cleared here or every later
        // toggle would stay blocked.
        isMoving = false;
        isZoomed = false;
        watch.transform.localPosition = startPosition;
        if (manager != null)
        {
            manager.GetComponent<IMenu>().ToggleMenu(false);
        }
    }
    void OnEnable()
    {
        isManagerActive = true;
    }

}

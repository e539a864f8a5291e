/*
 * Moves the water between two levels for DigitalCode. GoDown and GoUP set isDown and start
 * moveWaterCoroutine. The coroutine glides toward a target Y, snaps to a final Y and opens the
 * matching DigiDoor. It then points the keypad at that door and runs the callback. The snap height
 * differs from the glide target, e.g. GoDown glides to -20.5 and then jumps to -22.5.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterDown : MonoBehaviour
{
    public float speed = 1f;
    public bool isDown;
    private Vector3 targetPosition;
    public GameObject doorToOpenDown;
    public GameObject doorToOpenUp;
    [SerializeField] private DigitalCode digitalCode;
    void Start()
    {
    }
    void Update()
    {
    }
    public void GoDown(System.Action onComplete = null)
    {
        // GoDown first jumps the water to y = -12 before descending, while GoUP starts from
        // wherever the water is.
        transform.position = new Vector3(0f, -12f, 0f);
        isDown = true;
        StartCoroutine(moveWaterCoroutine(-20.5f, -22.5f, doorToOpenDown, onComplete));

    }
    public void GoUP(System.Action onComplete = null)
    {
        isDown = false;
        StartCoroutine(moveWaterCoroutine(-12.5f, -0.31f, doorToOpenUp, onComplete));


    }
    private System.Collections.IEnumerator moveWaterCoroutine(float targetY, float endY, GameObject doorToOpen, System.Action onComplete = null)
    {
        targetPosition = new Vector3(0f, targetY, 0f);

        // The glide counts as done within 0.01 units of the target.
        while (Vector3.Distance(transform.position, targetPosition) > 0.01f)
        {
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
            yield return null;
        }

        transform.position = new Vector3(0f, endY, 0f);//Water_Height_Start/Water_Height 
        doorToOpen.GetComponent<DigiDoor>().setDoorState(true);
        // The door opened here becomes the keypad's next door to toggle.
        if (doorToOpen == doorToOpenDown)
        {
            digitalCode.SetDoorToOpen(doorToOpenDown);
        }
        if(doorToOpen == doorToOpenUp)
        {
            digitalCode.SetDoorToOpen(doorToOpenUp);
        }
        onComplete?.Invoke();
    }
}

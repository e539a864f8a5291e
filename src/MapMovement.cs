/*
 * Moves, rotates and grows the object on all three axes at speed per second, flipping the sign
 * every duration seconds. The timer starts at zero, so the first frame goes forward and the
 * direction then reverses.
 */
using UnityEngine;

public class MapMovement : MonoBehaviour
{
    [SerializeField] private float speed = 50f;
    [SerializeField] private float duration = 1f;
    private float timer;

    void Update()
    {
        timer -= Time.deltaTime;
        transform.position += new Vector3(speed * Time.deltaTime, speed * Time.deltaTime, speed * Time.deltaTime);
        transform.rotation *= Quaternion.Euler(speed * Time.deltaTime, speed * Time.deltaTime, speed * Time.deltaTime);
        transform.localScale +=new Vector3(speed * Time.deltaTime, speed*Time.deltaTime, speed* Time.deltaTime);

        if (timer <= 0)
        {
            speed = -speed;
            timer = duration;
        }

       
    }
}

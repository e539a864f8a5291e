/*
 * Returns the object to its start position and rotation respawnDuration seconds after the player
 * touches it. Start records the pose. OnCollisionEnter arms the timer. Update counts the timer up
 * and then resets the pose and the timer together.
 */
using UnityEngine;
using Unity.VisualScripting;
public class BarrelRespawnHandler : MonoBehaviour
{

    [SerializeField] private float respawnDuration;
    private float respawnTimer;
    private Vector3 startPos;
    private Quaternion startRot;
    private bool isCollided;

    private void Start()
    {
        respawnTimer = 0;
        startPos = transform.position;
        startRot = transform.rotation;
        isCollided = false;
    }

    private void Update()
    {
        if (isCollided)
        {
            respawnTimer += Time.deltaTime;
            if (respawnTimer >= respawnDuration)
            {
                transform.position = startPos;
                transform.rotation = startRot;
                respawnTimer = 0;
                isCollided = false;
            }
        }

    }
    void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.CompareTag("Player"))
        {
            // Further player touches while the timer runs do not restart the count.
            isCollided = true;
        }
    }
}

/*
 * Each frame, lowers the assigned light's intensity by fadeSpeed per second until it is no longer
 * positive, and destroys the object three seconds after start.
 */
using UnityEngine;

public class ExplosionFlash : MonoBehaviour
{
    [Tooltip("La lumière à faire clignoter")]
    [SerializeField] private Light explosionLight;

    [Tooltip("La vitesse à laquelle la lumière disparaît")]
    [SerializeField] float fadeSpeed = 50f;

    void Start()
    {
        Destroy(gameObject, 3f);
    }

    void Update()
    {
        if (explosionLight != null && explosionLight.intensity > 0)
        {
            explosionLight.intensity -= fadeSpeed * Time.deltaTime;
        }
    }
}

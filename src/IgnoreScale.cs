using UnityEngine;

public class IgnoreScale : MonoBehaviour
{
    private Vector3 initialScale;

    /// <summary>
    /// Awake stores the scale before any Start can change it.
    /// </summary>
    void Awake()
    {
        // Sauvegarde l'échelle locale de départ
        initialScale = transform.localScale;
    }

    void Start()
    {
        // Cancels the parent's world scale once, at Start only: a parent scale of 2 turns 1 into
        // 0.5. A zero axis divides by zero.
        if (transform.parent != null)
        {
            // On applique l'inverse de l'échelle du parent sur l'échelle initiale
            transform.localScale = new Vector3(
                initialScale.x / transform.parent.lossyScale.x,
                initialScale.y / transform.parent.lossyScale.y,
                initialScale.z / transform.parent.lossyScale.z
            );
        }
    }
}

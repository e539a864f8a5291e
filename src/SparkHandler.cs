using UnityEngine;

public class SparkHandler : MonoBehaviour
{
    private float sparkTime;
    private float sparkDuration = 1f;

    void Update()
    {
        // Si le spark est enfant d'un RotateElice (pale en rotation), on ne le detruit PAS :
        // en devenant enfant, il a tourne AVEC la pale — toute etincelle faite en poussant
        // une pale garde alors sa rotation et repart dans le mauvais sens.
        // Le spark reste donc intact et part dans son sens d'origine.
        if (GetComponentInParent<RotateElice>() != null)
            return;

        // The timer only advances when not under a RotateElice, so sparks parented to a blade
        // never expire here.
        sparkTime += Time.deltaTime;

        if (sparkTime >= sparkDuration)
        {
            Destroy(gameObject);
        }
    }
}

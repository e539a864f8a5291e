using UnityEngine;

/// <summary>
/// HUD arrow pointing from the player toward where the damage came from. IndicatorInstancier sets
/// damageLocation (copied once) and playerObject (followed); the arrow turns as the player turns.
/// </summary>
public class DamageIndicator : MonoBehaviour
{
    public Vector3 damageLocation;
    public Transform playerObject;

    private void Update()
    {
        if (playerObject == null) return;

        // Angle, vu du dessus, entre le regard du joueur et la direction des degats
        Vector3 direction = damageLocation - playerObject.position;
        direction.y = 0f;
        Vector3 forward = playerObject.forward;
        forward.y = 0f;
        float angle = Vector3.SignedAngle(forward, direction, Vector3.up);

        // Sur le HUD, 0 pointe vers le haut et l'angle tourne dans le sens des aiguilles d'une montre
        transform.localRotation = Quaternion.Euler(0f, 0f, -angle);
    }
}

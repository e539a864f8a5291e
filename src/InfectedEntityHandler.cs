/*
 * Swaps this object's material and layer every frame. While eagle vision is active and the player
 * is within maximumViewDistance, the infected material and "Infected Entity" layer apply.
 * Otherwise, the material cached at start and the "Unmarked Infected Entity" layer are restored.
 */
using UnityEngine;

public class InfectedEntityHandler : MonoBehaviour
{
    [SerializeField] private float maximumViewDistance = 100f;
    [Header("Infected Entity Settings")]
    [SerializeField] private Material infectedEntityMaterial;
    private Material originalMaterial;

    private float distanceToPlayer;

    // Start is called before the first frame update
    void Start()
    {
        // Reading Renderer.material gives this object its own material instance, which is kept so
        // it can be put back later.
        originalMaterial = gameObject.GetComponent<Renderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        CalculateDistance();
        ApplyMaterial();
    }

    private void CalculateDistance()
    {
        // With no player, distanceToPlayer keeps its last value; it starts at 0, which counts as
        // within range.
        if (!GameManager.Instance.playerController) return;

        distanceToPlayer = Vector3.Distance(transform.position, GameManager.Instance.playerController.transform.position);
    }

    private void ApplyMaterial()
    {
        // With no activator, neither branch runs, so the material and layer stay as they are.
        if (EagleVisionActivator.instance)
        {
            if (EagleVisionActivator.instance.GetIsActivated() && distanceToPlayer <= maximumViewDistance) 
            {
                gameObject.GetComponent<Renderer>().material = infectedEntityMaterial;
                gameObject.layer = LayerMask.NameToLayer("Infected Entity");
            }
            else
            {
                gameObject.GetComponent<Renderer>().material = originalMaterial;
                gameObject.layer = LayerMask.NameToLayer("Unmarked Infected Entity");
            }
        }
    }
}

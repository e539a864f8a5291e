/*
 * Each frame, shows each suit part only while the workshop reports having its component, querying
 * HaveComponent with 0, 1 and 2 for the mask, suit and boots.
 */
using UnityEngine;

public class SuitMesh : MonoBehaviour
{
    [SerializeField] private MeshRenderer mask;

    [SerializeField] private MeshRenderer suit;

    [SerializeField] private MeshRenderer boots;

    [SerializeField] private ItemData maskData;
    [SerializeField] private ItemData suitData;
    [SerializeField] private ItemData bootsData;
    [SerializeField] private WorkshopZone workshop;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        mask.enabled = workshop.HaveComponent(0);
        suit.enabled = workshop.HaveComponent(1);
        boots.enabled = workshop.HaveComponent(2);
    }
}

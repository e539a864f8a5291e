/*
 * Each frame, rebuilds detectedTargets from allEnemy. It drops null or dead enemies from allEnemy,
 * then keeps an enemy only if its CapsuleCollider bounds touch the main camera's frustum, it is
 * within maxDetectionDistance, and a ray from the camera first hits a collider under the same root
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Ennemis;

public class CameraDetection : MonoBehaviour
{
    public Camera mainCam;
    public LayerMask targetLayer;
    public float maxDetectionDistance = 50f;
    public List<GameObject> detectedTargets = new List<GameObject>();
    public List<EnemyBase> allEnemy;

    [System.Obsolete]
    void Start()
    {
        mainCam = Camera.main;
        // Replaces any inspector value with the mask of the layer named "Enemy".
        targetLayer = LayerMask.GetMask("Enemy");
    }
 
    void Update()
    {
        // Cleared every frame, so readers only see the enemies that passed this frame's checks.
        detectedTargets.Clear();

        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(mainCam);

        //loop backwards for safe destroying
        for(int i = allEnemy.Count - 1; i >= 0; i--)
        {
            EnemyBase enemyBase = allEnemy[i];

            if (enemyBase == null || !enemyBase.IsAlive())
            {
                allEnemy.RemoveAt(i);
                continue;
            }

            GameObject obj = enemyBase.gameObject;

            CapsuleCollider col = obj.GetComponent<CapsuleCollider>();
            if (col == null) continue;

            if (!GeometryUtility.TestPlanesAABB(planes, col.bounds))
                continue;

            Vector3 dir = obj.transform.position - mainCam.transform.position;
            float dist = dir.magnitude;

            if (dist > maxDetectionDistance) continue;

            // The ray has no layer mask, so any collider in between blocks it. For example, an
            // enemy at 30 m behind a wall at 20 m hits the wall, the roots differ, and the enemy
            // is not added.
            if (Physics.Raycast(mainCam.transform.position, dir, out RaycastHit hit, dist))
            {
                // Roots are compared so that a hit on any child collider of the enemy still
                // counts.
                GameObject hitObj = hit.collider.transform.root.gameObject;
                GameObject originalObj = obj.transform.root.gameObject;
                
                if (hitObj == originalObj)
                {
                    detectedTargets.Add(obj);
                }
            }
        }
    }
}

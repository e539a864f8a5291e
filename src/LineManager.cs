/*
 * On Awake, creates one line prefab under this object for every icon in iconSkills. Each line is
 * drawn from the object named CenterSkill to that icon.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineManager : MonoBehaviour
{
    [SerializeField] private GameObject linePrefab;
    [SerializeField] private List<GameObject> iconSkills = new List<GameObject>(); 

    void Awake()
    {
        GenerateLines();
    }

   

    void GenerateLines()
    {
        // GameObject.Find needs an active object named exactly CenterSkill in the scene at Awake
        // time.
        RectTransform root = GameObject.Find("CenterSkill").GetComponent<RectTransform>();
        foreach (GameObject icon in iconSkills)
        {
            GameObject line = Instantiate(linePrefab, gameObject.GetComponent<RectTransform>());
            line.GetComponent<LineUI>().SetupLine(root, icon.GetComponent<RectTransform>());
        }
    }
}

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
        RectTransform root = GameObject.Find("CenterSkill").GetComponent<RectTransform>();
        foreach (GameObject start in iconSkills)
        {
            // One line instance is created per icon, parented under this RectTransform.
            GameObject l = Instantiate(linePrefab, gameObject.GetComponent<RectTransform>());
            var i = start.GetComponent<IconSkill>();
            l.GetComponent<LineUI>().SetupLine(root, start.GetComponent<RectTransform>());
        }
    }
}

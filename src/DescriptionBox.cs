/*
 * Each frame, shows the title, description and cost of the skill selected in SkillManager. It also
 * moves the box next to that skill's icon by converting the icon's world position into the
 * parent's local space and adding a fixed offset.
 */
using TMPro;
using UnityEngine;

public class DescriptionBox : MonoBehaviour
{

    [SerializeField] Vector3 offset = new Vector3(100,0,0);
    [SerializeField] TMP_Text title;
    [SerializeField] TMP_Text description;
    [SerializeField] TMP_Text cost;

    RectTransform rectTransform;
    UIScaleZoom zoom; 
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        zoom = GetComponentInParent<UIScaleZoom>();
    }
    void Update()
    {
        SkillManager s = SkillManager.Instance;
        // Data-type skills are never shown. When nothing is selected, the texts keep their last
        // values and the box stays where it was.
        if (s.selectedSkill != null && s.selectedSkill.type != SkillData.Type.Data)
        {
            title.text = s.selectedSkill.name;
            description.text = s.selectedSkill.description;
            cost.text = s.selectedSkill.cost.ToString();
        
            if (s.selectedSkillTranform != null)
            {
                var selectedPos = s.selectedSkillTranform.position;
                // With the default offset (100,0,0), the box sits 100 local units to the right of
                // the icon's centre.
                var localPosition = transform.parent.InverseTransformPoint(selectedPos );

                // anchoredPosition is a Vector2, so the z of the summed Vector3 is dropped.
                rectTransform.anchoredPosition = localPosition + offset;
            }


        }
    }
}

/*
 * Looks up the SkillTree input action once at Start and queries whether it was pressed every
 * frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
public class ToggleMenu : MonoBehaviour
{
    InputAction toggleSkillTree;
    [SerializeField] public GameObject skillTreeUI;
    void Start()
    {
        toggleSkillTree = InputSystem.actions.FindAction("SkillTree");
    } 
    void Update()
    {
        toggleSkillTree.WasPressedThisFrame();
    }
}

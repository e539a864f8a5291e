/*
 * Marks a scene object as a menu choice by giving it a MenuAction and an optional focus transform.
 * Interact passes the object to the MainMenuManager singleton, which decides what the action does.
 */
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
    public enum MenuAction
    {
        NewGame,
        Options,
        Credits,
        Quit
    }

    [SerializeField]
    private MenuAction m_Action;

    [SerializeField]
    private Transform m_FocusPoint;

    public MenuAction Action => m_Action;

    /// <summary>
    /// Falls back to this object's own transform when no focus point is assigned.
    /// </summary>
    public Transform FocusPoint =>
        m_FocusPoint != null ? m_FocusPoint : transform;

    public void Interact()
    {
        if (MainMenuManager.Instance == null)
        {
            Debug.LogError("InteractableObject: MainMenuManager.Instance is null.");
            return;
        }

        MainMenuManager.Instance.HandleInteraction(this);
    }
}

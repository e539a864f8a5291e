/*
 * Checks the GameManager kept across scenes, pausing, and the panels of PlayerUI. The scene test
 * loads a second scene through StandIn.SetScenes and SceneManager.LoadScene and adds a fresh
 * GameManager and PlayerController. It expects the first manager to remain the only one, with its
 * values kept and the new player registered on it. The pause test reads Time.timeScale, the
 * cursor, the weapons object and the player's enabled flag. The HUD tests drive the
 * DialogueManager callbacks and the ammo switch, comparing the active flags of UIElements in
 * order.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue: player state; the GameManager kept across scenes, the pause, and the HUD panels of PlayerUI.
public class GameStateTests
{
    [Fact]
    public void OneGameManagerKeepsItsStateAcrossScenes()
    {
        World.Reset();
        World.Player(out _);
        GameManager manager = GameManager.Instance;
        Assert.True(manager.hasWatch);
        manager.currentXP = 12;
        manager.hasSuit = true;
        manager.firstDoor = true;

        StandIn.SetScenes("Game", "Level 2");
        SceneManager.LoadScene("Level 2");
        // A second manager, as the next scene would hold one. After a frame only the original
        // manager may remain.
        new GameObject("GameManager").AddComponent<GameManager>();
        var player = new GameObject("Player").AddComponent<PlayerController>();
        StandIn.Step();
        Assert.Same(manager, GameManager.Instance);
        Assert.Single(Object.FindObjectsByType<GameManager>(FindObjectsSortMode.None));
        Assert.Equal(12, manager.currentXP);
        Assert.True(manager.hasSuit && manager.firstDoor);
        // The player created in the new scene replaces the one the kept manager pointed at.
        Assert.Same(player, manager.playerController);
    }

    [Fact]
    public void PausingFreezesTimeFreesTheCursorAndLocksThePlayer()
    {
        World.Reset();
        PlayerController player = World.Player(out _);
        GameManager manager = GameManager.Instance;

        manager.PauseGame(true);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(manager.weapons.activeSelf);
        Assert.False(player.enabled);

        manager.PauseGame(false);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(manager.weapons.activeSelf);
        Assert.True(player.enabled);

        // A second argument sets the time scale to that value instead of 0, and one frame then has
        // to run at that speed without exceptions.
        manager.PauseGame(true, 0.2f);
        Assert.Equal(0.2f, Time.timeScale);
        StandIn.Step();
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void TheHudHidesDuringADialogueAndShowsTheAmmoPanelChosen()
    {
        World.Reset();
        World.Player(out _);
        // The DialogueManager is disabled because only its static started and finished callbacks
        // are used.
        new GameObject("Dialogue").AddComponent<DialogueManager>().enabled = false;
        var ui = new GameObject("PlayerUI");
        // The object stays inactive until interactText and UIElements are filled, so PlayerUI
        // starts with them set and registers itself on GameManager.
        ui.SetActive(false);
        PlayerUI hud = ui.AddComponent<PlayerUI>();
        hud.interactText = Program.Child("Interact", ui.transform).gameObject;
        hud.UIElements = new[] { "Ammo", "Ammo Count", "Health", "Crosshair" }
            .Select(name => Program.Child(name, ui.transform).gameObject).ToArray();
        ui.SetActive(true);
        StandIn.Step();
        Assert.Same(ui, GameManager.Instance.playerUI);

        hud.setInteractText(false);
        Assert.False(hud.interactText.activeSelf);
        DialogueManager.OnDialogueStarted();
        Assert.All(hud.UIElements, e => Assert.False(e.activeSelf));
        DialogueManager.OnDialogueFinished();
        // The first two elements are alternatives. With drawAmmo on by default, "Ammo" shows and
        // "Ammo Count" stays hidden, while Health and Crosshair return.
        Assert.Equal(new[] { true, false, true, true }, hud.UIElements.Select(e => e.activeSelf));

        hud.HideUIElements();
        hud.drawAmmo = false;
        hud.ShowUIElements();
        // With drawAmmo off, ShowUIElements swaps the pair and shows "Ammo Count" instead of
        // "Ammo".
        Assert.Equal(new[] { false, true, true, true }, hud.UIElements.Select(e => e.activeSelf));
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void SwitchingTheAmmoPanelKeepsTheSamePanelsAfterADialogue()
    {
        World.Reset();
        World.Player(out _);
        // ItemsScene.Hud builds a HUD with three elements, the first two being the ammo pair.
        PlayerUI hud = ItemsScene.Hud();
        StandIn.Step();

        hud.SwitchDrawAmmo();
        Assert.Equal(new[] { false, true, true }, hud.UIElements.Select(e => e.activeSelf));
        DialogueManager.OnDialogueStarted();
        DialogueManager.OnDialogueFinished();
        // A dialogue hides and restores the panels without undoing the choice made by
        // SwitchDrawAmmo.
        Assert.Equal(new[] { false, true, true }, hud.UIElements.Select(e => e.activeSelf));
        hud.SwitchDrawAmmo();
        Assert.Equal(new[] { true, false, true }, hud.UIElements.Select(e => e.activeSelf));
        Assert.Empty(StandIn.Exceptions);
    }
}

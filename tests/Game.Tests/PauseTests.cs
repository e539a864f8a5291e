/*
 * Checks the pause menu end to end. The Pause action shows the canvas, stops time, frees the
 * cursor, disables the player and ramps up a UI blur. Continue undoes all of that, and Quit loads
 * the MenuRescale scene. A second test checks that the gamepad stick drives the mouse pointer only
 * while the cursor is unlocked, and that a button sound plays only once a clip is assigned.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// Issue: menus, options and input — the pause menu, its buttons and sounds, and the gamepad cursor.
public class PauseTests
{
    [Fact]
    public void PauseStopsTheGameWithBlurAndContinueOrQuitLeaveIt()
    {
        World.Reset();
        PlayerController player = World.Player(out Gun gun);
        StandIn.SetScenes("Game", "MenuRescale");
        PausingHandler pausing = World.BuildPause(player, out Canvas canvas, out Material blur);
        var buttons = canvas.gameObject.AddComponent<PauseButtonHandler>();
        AudioSource click = canvas.gameObject.AddComponent<AudioSource>();
        click.clip = AudioClip.Create("Click", 4410, 1, 44100, false);
        Assert.False(canvas.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        StandIn.Press("Player/Pause");
        StandIn.Step();
        Assert.True(canvas.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(player.enabled);
        // The blur ramps over time: after 0.2 s amountBlur sits near 1, and by 0.5 s the shader's
        // _UIBlur has reached its full value of 2.
        StandIn.Run(0.2f);
        Assert.InRange(pausing.amountBlur, 0.8f, 1.2f);
        StandIn.Run(0.3f);
        Assert.Equal(2f, blur.GetFloat("_UIBlur"));

        buttons.ContinueButton();
        Assert.True(click.isPlaying);
        StandIn.Step();
        Assert.False(canvas.gameObject.activeSelf);
        Assert.Equal((1f, CursorLockMode.Locked, true), (Time.timeScale, Cursor.lockState, player.enabled));
        StandIn.Run(0.5f);
        // Half a second after Continue the blur is back at zero, so the fade runs in both
        // directions.
        Assert.Equal(0f, blur.GetFloat("_UIBlur"));

        StandIn.Press("Player/Pause");
        StandIn.Step();
        buttons.QuitButton();
        StandIn.Step();
        Assert.Equal("MenuRescale", SceneManager.GetActiveScene().name);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void GamepadMovesTheFreeCursorOnlyAndButtonsPlayTheirSound()
    {
        World.Reset();
        var cursor = new GameObject("EventSystem").AddComponent<GamepadCursor>();
        StandIn.Step();
        // While the cursor is locked, the held stick must leave the pointer at the origin.
        Cursor.lockState = CursorLockMode.Locked;
        StandIn.Hold("<Gamepad>/leftStick", new Vector2(1f, 0f));
        StandIn.Run(0.5f);
        Assert.Equal(Vector2.zero, Mouse.current.position.ReadValue());

        Cursor.lockState = CursorLockMode.None;
        // Time is frozen here as it is in the pause menu, so a pointer that still moves shows the
        // cursor is not driven by scaled time.
        Time.timeScale = 0f;
        StandIn.Run(0.5f);
        Assert.InRange(Mouse.current.position.ReadValue().x, 1459f, 1461f);
        Assert.Equal(540f, Mouse.current.position.ReadValue().y);

        var sound = new GameObject("Button").AddComponent<ButtonSound>();
        sound.buttonAudioSource = sound.gameObject.AddComponent<AudioSource>();
        // With no clip assigned, PlayButtonSound must play nothing and throw nothing.
        sound.PlayButtonSound();
        Assert.False(sound.buttonAudioSource.isPlaying);
        sound.buttonAudioClip = AudioClip.Create("Click", 4410, 1, 44100, false);
        sound.PlayButtonSound();
        Assert.True(sound.buttonAudioSource.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }
}

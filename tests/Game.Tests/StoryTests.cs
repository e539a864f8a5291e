/*
 * Drives the player-remark components and the cinematic caption through the StandIn frame host,
 * and checks audio playback and TextMeshPro text at set points in simulated time. Each test resets
 * the world, builds its objects with the static helpers at the bottom, then advances time with
 * StandIn.Run and checks state between runs. The helpers set private serialized fields by name
 * through World.Set or reflection, so those strings must match the component fields exactly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 9, jobs 2 and 3: the player's remarks (PlayerQuoteConditionHandler, PlayerQuoteHandler) and the cinematic caption (TexteCinematiquePro).
public class StoryTests
{
    [Fact]
    public void RemarkPlaysOnceAfterEveryPropIsBrokenAndItsSubtitleClears()
    {
        World.Reset();
        PlayerQuoteHandler quotes = Quotes(out AudioSource voice, out TextMeshProUGUI subtitle);
        FragmentOnImpact crate = Prop("Crate"), barrel = Prop("Barrel");
        // One-second delay and two props: the remark must wait for both props to break and then
        // for the delay.
        Condition("ObjectDestruction", 1f, props: new[] { crate, barrel });

        StandIn.Run(0.5f);
        crate.Break(Vector3.zero);
        // By now 2.5 s have passed with only the crate broken, so silence shows that one broken
        // prop is not enough to start the remark.
        StandIn.Run(2f);
        Assert.False(voice.isPlaying);

        barrel.Break(Vector3.zero);
        // Only half of the one-second delay has run since the barrel broke, so it is still silent;
        // the next 0.6 s crosses the delay at 1.1 s.
        StandIn.Run(0.5f);
        Assert.False(voice.isPlaying);
        StandIn.Run(0.6f);
        Assert.True(voice.isPlaying);
        // Only the first letter is checked because the subtitle is typed out rather than set
        // whole.
        Assert.StartsWith("W", subtitle.text);
        StandIn.Run(0.8f);
        Assert.Equal("Well done", subtitle.text);
        // The quote clip is 88200 samples at 44100 Hz, two seconds long, and the subtitle is
        // expected to be cleared within this 3.1 s.
        StandIn.Run(3.1f);
        Assert.Equal("", subtitle.text);
        // Three more seconds with an empty subtitle and a silent voice show the remark plays once
        // and does not refill the subtitle.
        StandIn.Run(3f);
        Assert.Equal("", subtitle.text);
        Assert.False(voice.isPlaying);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void RemarkWaitsForEveryListedEnemyAndTypesInTheLauncherLanguage()
    {
        World.Reset();
        // LauncherData.language is static, so this value selects the French quote text for the
        // handler built below.
        LauncherData.language = "fr";
        Quotes(out AudioSource voice, out TextMeshProUGUI subtitle);
        Ennemis.InfectedCadaverController first = Enemy(), second = Enemy();
        // Zero delay, so the only wait is for both listed enemies to die.
        Condition("KillingEnemies", 0f, enemies: new[] { first, second });

        // Each enemy takes 1000 damage, which this test treats as fatal; one death alone must not
        // start the remark.
        first.TakeDamage(1000f);
        StandIn.Run(0.5f);
        Assert.False(voice.isPlaying);
        second.TakeDamage(1000f);
        StandIn.Run(1f);
        Assert.True(voice.isPlaying);
        Assert.Equal("Bien joué", subtitle.text);
    }

    [Fact]
    public void RemarkInAnotherLanguagePlaysWithoutSubtitle()
    {
        World.Reset();
        // For a language with neither quote text, the voice is expected to play with an empty
        // subtitle and no exception.
        LauncherData.language = "de";
        Quotes(out AudioSource voice, out TextMeshProUGUI subtitle);
        // An empty prop list leaves nothing to break, so the condition holds at once and only the
        // zero delay comes before playback.
        Condition("ObjectDestruction", 0f, props: new FragmentOnImpact[0]);

        StandIn.Run(1f);
        Assert.True(voice.isPlaying);
        Assert.Equal("", subtitle.text);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CaptionTypesTheRussianTextThenScramblesIntoTheEnglishOne()
    {
        World.Reset();
        TexteCinematiquePro caption = Caption(out Image prompt, out Sprite key, out _);

        // No gamepad button has been pressed, so activation is expected to put the keyboard sprite
        // on the prompt.
        caption.gameObject.SetActive(true);
        Assert.Same(key, prompt.sprite);
        // Nothing shows for the first half second; by 1.1 s the looping typing sound plays and the
        // text is a non-empty prefix of texteRusse.
        StandIn.Run(0.5f);
        Assert.Equal("", caption.texteUI.text);
        StandIn.Run(0.6f);
        Assert.True(caption.audioSource.isPlaying);
        Assert.True(caption.texteRusse.StartsWith(caption.texteUI.text) && caption.texteUI.text.Length > 0);
        // At 3.6 s the Russian line is complete and the typing loop has stopped.
        StandIn.Run(2.5f);
        Assert.Equal(caption.texteRusse, caption.texteUI.text);
        Assert.False(caption.audioSource.isPlaying);
        // At 5.8 s the text has the English line's length but not its letters, the scrambled stage
        // between the two lines.
        StandIn.Run(2.2f);
        Assert.Equal(caption.texteAnglais.Length, caption.texteUI.text.Length);
        Assert.NotEqual(caption.texteAnglais, caption.texteUI.text);
        // By 7.3 s the scramble has settled on texteAnglais.
        StandIn.Run(1.5f);
        Assert.Equal(caption.texteAnglais, caption.texteUI.text);
        Assert.Empty(StandIn.Exceptions);
    }

    [Fact]
    public void CaptionShowsTheGamepadPromptAndPlayGlitchTextReplaysWhenNotActive()
    {
        World.Reset();
        // The gamepad press comes before the caption exists, so the prompt must follow the last
        // device used, not only presses made while the caption is active.
        StandIn.Press("<Gamepad>/buttonSouth");
        StandIn.Step();
        TexteCinematiquePro caption = Caption(out Image prompt, out _, out Sprite pad);
        caption.gameObject.SetActive(true);
        Assert.Same(pad, prompt.sprite);

        // With notActive set, enabling the object again must leave the caption blank for a full 8
        // s.
        caption.notActive = true;
        caption.gameObject.SetActive(false);
        caption.gameObject.SetActive(true);
        StandIn.Run(8f);
        Assert.Equal("", caption.texteUI.text);

        // PlayGlitchText starts the sequence on demand; right after the call the text is still
        // blank, and the English line is reached within 8 s.
        caption.PlayGlitchText();
        Assert.Equal("", caption.texteUI.text);
        StandIn.Run(8f);
        Assert.Equal(caption.texteAnglais, caption.texteUI.text);
        Assert.Empty(StandIn.Exceptions);
    }

    /// <summary>
    /// The subtitle text, the handler, the voice source and the typing source all share one object;
    /// the typing clip is one second of 44100 Hz mono.
    /// </summary>
    static PlayerQuoteHandler Quotes(out AudioSource voice, out TextMeshProUGUI subtitle)
    {
        var go = new GameObject("Subtitle");
        subtitle = go.AddComponent<TextMeshProUGUI>();
        var quotes = go.AddComponent<PlayerQuoteHandler>();
        voice = go.AddComponent<AudioSource>();
        var typing = go.AddComponent<AudioSource>();
        typing.clip = AudioClip.Create("Typing", 44100, 1, 44100, false);
        World.Set(quotes, "playerSource", voice);
        World.Set(quotes, "textSource", typing);
        World.Set(quotes, "textClip", typing.clip);
        return quotes;
    }

    /// <summary>
    /// Null prop or enemy lists become empty arrays, which the test with no props relies on.
    /// </summary>
    static void Condition(string type, float delay, FragmentOnImpact[] props = null, Ennemis.InfectedCadaverController[] enemies = null)
    {
        var handler = new GameObject("Remark").AddComponent<PlayerQuoteConditionHandler>();
        // conditionType is set by reflection with Enum.Parse on the field's own type, so the type
        // string must name an enum member exactly or Parse throws.
        var field = typeof(PlayerQuoteConditionHandler).GetField("conditionType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        field.SetValue(handler, System.Enum.Parse(field.FieldType, type));
        World.Set(handler, "destroyableObjects", props ?? new FragmentOnImpact[0]);
        World.Set(handler, "enemiesToBeKilled", enemies ?? new Ennemis.InfectedCadaverController[0]);
        World.Set(handler, "startAfterSeconds", delay);
        // The quote clip is 88200 samples at 44100 Hz, two seconds of audio.
        World.Set(handler, "playerQuote", AudioClip.Create("Quote", 88200, 1, 44100, false));
        World.Set(handler, "quoteTextEnglish", "Well done");
        World.Set(handler, "quoteTextFrench", "Bien joué");
    }

    static FragmentOnImpact Prop(string name) => new GameObject(name).AddComponent<FragmentOnImpact>();

    static Ennemis.InfectedCadaverController Enemy()
    {
        var enemy = new GameObject("Infected").AddComponent<Ennemis.InfectedCadaverController>();
        // mainCollider takes whichever CapsuleCollider the enemy object holds once the controller
        // has been added.
        World.Set(enemy, "mainCollider", enemy.GetComponent<CapsuleCollider>());
        World.Set(enemy, "skeletonRoot", Program.Child("Skeleton", enemy.transform));
        return enemy;
    }

    // The caption as a cinematic holds it, inactive until the cinematic shows it.
    static TexteCinematiquePro Caption(out Image prompt, out Sprite key, out Sprite pad)
    {
        var go = new GameObject("Caption");
        // The object is made inactive before components are added, so their Awake waits until the
        // test activates it, after every field below is filled in.
        go.SetActive(false);
        var caption = go.AddComponent<TexteCinematiquePro>();
        caption.texteUI = go.AddComponent<TextMeshProUGUI>();
        caption.audioSource = go.AddComponent<AudioSource>();
        // The typing clip loops, so the caption test can check that it stops once the Russian line
        // is done.
        caption.audioSource.clip = AudioClip.Create("Typing", 44100, 1, 44100, true);
        caption.audioSource.loop = true;
        caption.glitchSound = AudioClip.Create("Glitch", 22050, 1, 44100, false);
        prompt = caption.image = Program.Child("Prompt", go.transform).gameObject.AddComponent<Image>();
        caption.buttonKeySprite = key = new Sprite();
        caption.buttonGamepadSprite = pad = new Sprite();
        return caption;
    }
}

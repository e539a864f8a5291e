/*
 * Runs branching dialogues read from a JSON file of lines keyed by index, typing each line with a
 * scrambled-text effect, voicing it and offering choices on buttons. Activate resets the state,
 * loads the file and enables the object; OnEnable can then freeze the player. Each Update shows
 * the skip button, starts a pending line, reads clicks or controller choices and watches for the
 * player leaving the zone. A choice, from a choix button or Choice1 to Choice3, shows the player's
 * answer through StartPlayerDialogue, and the next click moves to that choice's target line. Index
 * -1 ends the dialogue; Deactivate fires the finish events and disables the object, and OnDisable
 * gives control back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// Set by Activate before LoadJson; it names the TextAsset under
    /// Resources/Dialogues/&lt;language&gt;/.
    /// </summary>
    private string dialogueFileName;

    [Header("Events")]
    public static Action OnDialogueStarted;
    /// <summary>
    /// Fired only by Deactivate.
    /// </summary>
    public static Action OnDialogueFinished;

    [Header("UI References")]
    [SerializeField]
    private TextMeshProUGUI dialogue;

    [SerializeField]
    private Image dialoguePanel;

    [SerializeField]
    private GameObject skipButton;

    [SerializeField]
    private Button[] buttons;

    [Header("GameObjects to lock")]
    [SerializeField]
    private PlayerController playerControllerComponent;

    [SerializeField]
    private WeaponMovement weaponMovementComponent;

    /// <summary>
    /// Keys are line indexes as strings, matched with index.ToString(); the dictionary keeps its
    /// previous content when the file is not found.
    /// </summary>
    private Dictionary<string, DialogueData> dialogues;
    /// <summary>
    /// Current line; -1 means the dialogue has ended.
    /// </summary>
    private int index;
    /// <summary>
    /// Line to go to after the shown player answer; while it is -1, Update stops reading controller
    /// choices.
    /// </summary>
    private int futureIndex;
    private int chosenIndex;

    [HideInInspector]
    public bool dialogueHasStarted;
    private bool choicesAreDisplayed;
    private bool controllerChoicesEnabled;
    private bool isPlayerDialogue;
    /// <summary>
    /// Recomputed every frame by HandleSkipButton, and false during typing and scrambling because
    /// the typed characters are random.
    /// </summary>
    private bool isTextFullyDisplayed;
    /// <summary>
    /// ShowChoices makes the panel transparent; StartDialogue and StartPlayerDialogue restore this
    /// colour.
    /// </summary>
    private Color panelBaseColor;

    /// <summary>
    /// False when Activate got no zone, so an ended dialogue then closes at once.
    /// </summary>
    public bool IsPlayerInZone =>
        currentZoneDialogue != null && currentZoneDialogue.isPlayerInZone;

    private bool isPlayerStopped;
    private bool isCursorUnlocked;
    private ZoneDialogue currentZoneDialogue;

    [Serializable]
    public class DialogueData
    {
        public string Dialogue;
        public float Speed;
        /// <summary>
        /// choiceNames, choiceDialogues and choiceTargets are read at the same choice position:
        /// button label, player answer and next line index.
        /// </summary>
        public string[] choiceNames;
        public string[] choiceDialogues;
        public int[] choiceTargets;
        /// <summary>
        /// -1 plays no voice; any other value indexes paroleAudioClip.
        /// </summary>
        public int VoiceIndex;
        /// <summary>
        /// Maps a choice position to an index into repondAudioClip; it may be null.
        /// </summary>
        public int[] ChoiceIndexes;
    }

    public static DialogueManager instance;

    [Header("Audio")]
    public AudioSource paroleAudioSource;
    public AudioSource repondAudioSource;
    public AudioSource textAudioSource;
    public AudioClip[] paroleAudioClip;
    public AudioClip[] repondAudioClip;
    public AudioClip textAudioClip;

    [Header("Glitch & Translation Settings")]
    [SerializeField] private float glitchDuration = 0.6f;
    [SerializeField] private float glitchUpdateInterval = 0.05f;
    /// <summary>
    /// Source of the random characters typed before each real line appears.
    /// </summary>
    private string cyrillicAlphabet =
        "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдеёжзийклмнопрстуфхцчшщъыьэюя";
    public AudioClip glitchSound;

    public void LoadJson()
    {
        // Example: language "en" and file "intro" load Resources/Dialogues/en/intro.
        TextAsset jsonText = Resources.Load<TextAsset>(
            $"Dialogues/{LauncherData.language}/{dialogueFileName}"
        );
        if (jsonText != null)
            dialogues = JsonConvert.DeserializeObject<Dictionary<string, DialogueData>>(
                jsonText.text
            );
    }

    private bool playerLeftZone;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        panelBaseColor = dialoguePanel.color;

        foreach (Button button in buttons)
            button.gameObject.SetActive(false);

        dialogue.text = string.Empty;
    }

    private void Update()
    {
        // HandleSkipButton runs first so that isTextFullyDisplayed is current for the zone-leave
        // check below.
        HandleSkipButton();
        HandleDialogue();
        CheckChoicesDisplay();
        AllowControllerChoice();
        if (futureIndex > -1)
            HandleControllerChoices();

        // Leaving the zone closes the dialogue only after every voice and the typing sound have
        // stopped and the line is fully shown (or the choices show), so no line is cut off.
        if (playerLeftZone)
        {
            bool allAudioStopped =
                !paroleAudioSource.isPlaying
                && !repondAudioSource.isPlaying
                && !textAudioSource.isPlaying;

            // While NPC choices wait for a pick, the line text is empty, so visible choices count
            // as ready.
            bool textReady = isTextFullyDisplayed || (choicesAreDisplayed && !isPlayerDialogue);

            if (allAudioStopped && textReady)
            {
                playerLeftZone = false;
                Deactivate();
            }
        }
    }

    private void HandleSkipButton()
    {
        if (index <= -1 || dialogues == null)
        {
            skipButton.SetActive(false);
            return;
        }

        string fullText = isPlayerDialogue
            ? dialogues[index.ToString()].choiceDialogues[chosenIndex]
            : dialogues[index.ToString()].Dialogue;

        isTextFullyDisplayed = dialogue.text == fullText;

        // The skip button appears only for dialogues that froze the player, once the line is fully
        // shown.
        bool showSkip = isPlayerStopped && isTextFullyDisplayed && dialogueHasStarted;

        // Ne pas afficher le bouton Skip pendant que les choix sont affichés
        if (choicesAreDisplayed && !isPlayerDialogue)
        {
            showSkip = false;
        }

        skipButton.SetActive(showSkip);
    }

    private void HandleDialogue()
    {
        // A cleared dialogueHasStarted, from Activate or SetNewIndex, makes this frame start the
        // current line.
        if (!dialogueHasStarted)
            StartDialogue();

        if (
            index > -1
            && (InputSystem.actions.FindAction("Click").WasPressedThisFrame()
            || InputSystem.actions.FindAction("Skip").WasPressedThisFrame())
        )
        {
            // Click and Skip do nothing unless the dialogue was activated with unlockCursor.
            if (!isCursorUnlocked)
                return;

            string fullText = dialogues[index.ToString()].Dialogue;

            // First press while an NPC line is still typing: stopping all coroutines ends both the
            // typing and the scramble, and the full line is set at once.
            if (dialogue.text != fullText && !choicesAreDisplayed && !isPlayerDialogue)
            {
                StopAllCoroutines();
                dialogue.text = fullText;
                textAudioSource.Stop();
            }
            else if (!isPlayerDialogue)
            {
                // Second press: a line without choices ends the dialogue by setting index to -1,
                // and a line with choices shows them; once they are shown, further presses do
                // nothing here.
                if (dialogues[index.ToString()].choiceNames.Length == 0)
                    index = -1;
                else if (!choicesAreDisplayed)
                    ShowChoices();
            }

            // For a player answer, the press either completes the typing or, once the answer is
            // complete, moves to futureIndex and starts that line in this same frame.
            if (isPlayerDialogue)
            {
                string answerText = dialogues[index.ToString()].choiceDialogues[chosenIndex];
                if (dialogue.text != answerText)
                {
                    StopAllCoroutines();
                    dialogue.text = answerText;
                    textAudioSource.Stop();
                }
                else
                {
                    SetNewIndex(futureIndex);
                    StartDialogue();
                }
            }
        }
        // SkipDialogue closes the dialogue at any point, but only when it froze the player.
        if (
            isPlayerStopped
            && InputSystem.actions.FindAction("SkipDialogue").WasPressedThisFrame()
        )
        {
            Deactivate();
        }

        // At index -1 the dialogue closes outside the zone, or at once when it froze the player
        // (who could not leave the zone). Otherwise it stays open inside the zone.
        if (index <= -1 && (!IsPlayerInZone || isPlayerStopped))
        {
            Deactivate();
        }
    }

    private void ShowChoices()
    {
        // The panel turns transparent while choices show, and the line text is cleared.
        dialoguePanel.color = new Color(0, 0, 0, 0);
        dialogue.text = string.Empty;

        // There must be at least as many buttons as choiceNames; all labels type at once in
        // parallel coroutines under a single typing sound.
        for (int i = 0; i < dialogues[index.ToString()].choiceNames.Length; i++)
        {
            buttons[i].gameObject.SetActive(true);
            // The choix component on the button gets the target and position that its click passes
            // to StartPlayerDialogue.
            buttons[i].GetComponentInChildren<choix>().choiceTarget = dialogues[index.ToString()]
                .choiceTargets[i];
            buttons[i].GetComponentInChildren<choix>().choiceIndex = i;
            StartCoroutine(
                TypeLine(
                    dialogues[index.ToString()].choiceNames[i],
                    buttons[i].GetComponentInChildren<TextMeshProUGUI>()
                )
            );
        }

        PlayTextSound();
        choicesAreDisplayed = true;
    }

    System.Collections.IEnumerator TypeLine(string targetText, TextMeshProUGUI textMesh)
    {
        textMesh.text = "";
        // Speed is seconds per character for the current line, and choice labels use it too.
        float speed = dialogues[index.ToString()].Speed;

        // Préparer la phrase glitch
        string glitchText = "";
        // Spaces are kept, so the scrambled text has the same word lengths as the real line.
        for (int i = 0; i < targetText.Length; i++)
        {
            glitchText +=
                (targetText[i] == ' ' ? ' ' : cyrillicAlphabet[UnityEngine.Random.Range(0, cyrillicAlphabet.Length)]).ToString();
        }

        // Effet de machine à écrire caractère par caractère
        foreach (char c in glitchText.ToCharArray())
        {
            // Example: a 10-character line at Speed 0.05 takes 0.5 s to type, then waits 0.1 s
            // before the scramble.
            textMesh.text += c;
            yield return new WaitForSeconds(speed);
        }

        textAudioSource.Stop();

        // Effet de glitch court à la fin
        yield return new WaitForSeconds(0.1f);
        float timer = 0f;
        textAudioSource.PlayOneShot(glitchSound);

        // timer counts fixed steps, not elapsed time: glitchDuration 0.6 with an interval of 0.05
        // gives 12 scrambles, each followed by a 0.05 s wait.
        while (timer < glitchDuration)
        {
            char[] glitch = new char[targetText.Length];
            for (int i = 0; i < targetText.Length; i++)
            {
                // The int overload of Random.Range excludes 126, so the codes run from 33 to 125.
                glitch[i] = targetText[i] != ' ' ? (char)UnityEngine.Random.Range(33, 126) : ' ';
            }

            textMesh.text = new string(glitch);
            timer += glitchUpdateInterval;
            yield return new WaitForSeconds(glitchUpdateInterval);
        }

        // Après l'effet, affichage du texte correct
        textMesh.text = targetText;
    }

    public void StartDialogue()
    {
        dialoguePanel.color = panelBaseColor;
        isPlayerDialogue = false;
        dialogueHasStarted = true;
        OnDialogueStarted?.Invoke();
        // The started event fires even at -1; HandleDialogue then closes the dialogue.
        if (index <= -1)
            return;

        foreach (Button button in buttons)
            button.gameObject.SetActive(false);

        // Play the character's voice sound
        if (dialogues[index.ToString()].VoiceIndex != -1)
            PlayParoleSound(dialogues[index.ToString()].VoiceIndex);

        // The typing sound starts alongside the line and is stopped when TypeLine finishes typing
        // or a click completes the line.
        StartCoroutine(TypeLine(dialogues[index.ToString()].Dialogue, dialogue));
        PlayTextSound();
    }

    /// <summary>
    /// choiceIndex picks the answer text and voice from the current line. choiceTarget becomes the
    /// next index once the answer has been read.
    /// </summary>
    public void StartPlayerDialogue(int choiceTarget, int choiceIndex)
    {
        dialoguePanel.color = panelBaseColor;
        futureIndex = choiceTarget;
        chosenIndex = choiceIndex;
        // Blocks controller picks until AllowControllerChoice sees the choices of an NPC line
        // again.
        controllerChoicesEnabled = false;

        isPlayerDialogue = true;
        dialogueHasStarted = true;
        OnDialogueStarted?.Invoke();

        foreach (Button button in buttons)
            button.gameObject.SetActive(false);

        // Play the player's response sound
        if (
            dialogues[index.ToString()].ChoiceIndexes != null
            && choiceIndex < dialogues[index.ToString()].ChoiceIndexes.Length
        )
            PlayReponseSound(dialogues[index.ToString()].ChoiceIndexes[choiceIndex]);

        // index still points at the line that offered the choice until the next click calls
        // SetNewIndex.
        StartCoroutine(TypeLine(dialogues[index.ToString()].choiceDialogues[chosenIndex], dialogue));
        PlayTextSound();
    }

    private void CheckChoicesDisplay()
    {
        if (index <= -1 || !choicesAreDisplayed || isPlayerDialogue)
            return;

        // Returns early while any label still differs, so the typing sound stops only after every
        // label has finished its scramble.
        for (int i = 0; i < dialogues[index.ToString()].choiceNames.Length; i++)
        {
            TextMeshProUGUI buttonText =
                buttons[i].GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText.text != dialogues[index.ToString()].choiceNames[i])
                return;
        }

        textAudioSource.Stop();
    }

    private void AllowControllerChoice()
    {
        if (index <= -1 || !choicesAreDisplayed || isPlayerDialogue)
            return;

        // Enabled only while an NPC line's choices are on screen.
        controllerChoicesEnabled = true;
    }

    private void HandleControllerChoices()
    {
        if (!controllerChoicesEnabled)
            return;

        // Choice2 and Choice3 are read only when the line has that many targets.
        if (InputSystem.actions.FindAction("Choice1").WasPressedThisFrame())
        {
            controllerChoicesEnabled = false;
            StartPlayerDialogue(dialogues[index.ToString()].choiceTargets[0], 0);
        }
        else if (
            InputSystem.actions.FindAction("Choice2").WasPressedThisFrame()
            && dialogues[index.ToString()].choiceTargets.Length >= 2
        )
        {
            controllerChoicesEnabled = false;
            StartPlayerDialogue(dialogues[index.ToString()].choiceTargets[1], 1);
        }
        else if (
            InputSystem.actions.FindAction("Choice3").WasPressedThisFrame()
            && dialogues[index.ToString()].choiceTargets.Length >= 3
        )
        {
            controllerChoicesEnabled = false;
            StartPlayerDialogue(dialogues[index.ToString()].choiceTargets[2], 2);
        }
    }

    public void SetNewIndex(int newIdx)
    {
        // Clearing these flags makes the next HandleDialogue call StartDialogue for the new index.
        index = newIdx;
        dialogueHasStarted = false;
        choicesAreDisplayed = false;
    }

    // ----------
    // AUDIO METHODS
    // ----------
    private void PlayParoleSound(int i)
    {
        // A missing source, an index past the end of the array or an empty slot plays nothing.
        if (
            paroleAudioSource
            && paroleAudioClip.Length > i
            && paroleAudioClip[i] != null
        )
            paroleAudioSource.PlayOneShot(paroleAudioClip[i]);
    }

    private void PlayReponseSound(int i)
    {
        if (
            repondAudioSource
            && repondAudioClip.Length > i
            && repondAudioClip[i] != null
        )
            repondAudioSource.PlayOneShot(repondAudioClip[i]);
    }

    /// <summary>
    /// stopsPlayer is stored as isPlayerStopped. When it is true, OnEnable freezes the player and
    /// the skip button may show.
    /// </summary>
    public void Activate(
        string fileName,
        bool stopsPlayer,
        bool unlockCursor,
        ZoneDialogue zoneDialogue = null
    )
    {
        // A running dialogue is cut: its coroutines and all three sources stop, so nothing keeps
        // typing into the reset text.
        if (dialogueHasStarted)
        {
            StopAllCoroutines();
            paroleAudioSource.Stop();
            repondAudioSource.Stop();
            textAudioSource.Stop();
        }

        index = 0;
        futureIndex = 0;
        dialogueHasStarted = false;
        choicesAreDisplayed = false;
        controllerChoicesEnabled = false;
        isTextFullyDisplayed = false;
        playerLeftZone = false;

        // Must be set before SetActive below, because enabling the object runs OnEnable, which
        // reads isPlayerStopped; if the object is already active, OnEnable does not run again.
        isPlayerStopped = stopsPlayer;
        isCursorUnlocked = unlockCursor;
        currentZoneDialogue = zoneDialogue;

        dialogueFileName = fileName;
        LoadJson();
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        // The static event fires before the zone's own callback.
        OnDialogueFinished?.Invoke();
        if (currentZoneDialogue != null)
            currentZoneDialogue.OnDialogueFinished();
        index = 0;
        dialogueHasStarted = false;
        choicesAreDisplayed = false;
        dialogue.text = string.Empty;
        // Disabling the object stops its coroutines and runs OnDisable, which gives control back.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Same reset as Deactivate, but the object stays active and the static OnDialogueFinished
    /// event is not fired.
    /// </summary>
    private void ResetDialogue()
    {
        index = 0;
        if (currentZoneDialogue != null)
            currentZoneDialogue.OnDialogueFinished();
        dialogue.text = string.Empty;
        dialogueHasStarted = false;
        choicesAreDisplayed = false;
    }

    private void PlayTextSound()
    {
        // Plays the clip already set on textAudioSource.
        if (textAudioClip != null)
            textAudioSource.Play();
    }

    private void OnEnable()
    {
        // Only a dialogue activated with stopsPlayer freezes the player.
        if (!isPlayerStopped)
            return;

        if (playerControllerComponent != null)
        {
            // Zeroes the velocity of the Rigidbody on the player's root, so the player does not
            // keep sliding once its controller is disabled.
            playerControllerComponent
                .transform.root.GetComponent<Rigidbody>()
                .linearVelocity = Vector3.zero;
            playerControllerComponent.enabled = false;
            playerControllerComponent.transform.GetComponent<PlayerInput>().enabled = false;
        }

        if (weaponMovementComponent != null)
            weaponMovementComponent.enabled = false;

        Gun.leGunPasEstActifAttentionLesFilles = true;
    }

    private void OnDisable()
    {
        // Restores control whether or not OnEnable froze the player, and relocks the cursor.
        if (playerControllerComponent != null)
        {
            playerControllerComponent.transform.GetComponent<PlayerInput>().enabled = true;
            playerControllerComponent.enabled = true;
        }

        if (weaponMovementComponent != null)
            weaponMovementComponent.enabled = true;
        Cursor.lockState = CursorLockMode.Locked;
        // Invoke calls the method by name, so renaming corouprout would break this call without a
        // compile error.
        Invoke("corouprout", 0.1f);
    }

    private void corouprout()
    {
        Gun.leGunPasEstActifAttentionLesFilles = false;
    }

    /// <summary>
    /// Only sets a flag; Update closes the dialogue once the audio and text are done.
    /// </summary>
    public void NotifyPlayerLeftZone()
    {
        playerLeftZone = true;
    }
}

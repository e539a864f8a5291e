/*
 * A keypad puzzle: interacting opens a paused on-screen keypad, KeyButton presses add or delete
 * digits, and CheckCode compares the input with correctCode. A correct code toggles the target
 * door's animator. It then either moves the water, which reassigns the door and re-enables the
 * keypad when done, or re-enables the keypad after a short delay. isActivate locks input in the
 * meantime. Opening hides every object in objects and closing shows them again, followed by a
 * half-second cooldown before the keypad can reopen.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;

public class DigitalCode : MonoBehaviour, Iinteractable
{
    [Header("Code Settings")]
    public string correctCode = "1234";
    public bool isActivate;
    private string currentInput = "";

    [Header("References UI")]
    public GameObject keypadUI;
    public TMP_Text[] screenText;
    [Header("Player Reference")]
    public PlayerController player;


    [SerializeField] GameObject doorToOpen;
    private AudioSource audioSource;
    [SerializeField] private AudioClip keySound;
    [SerializeField] private AudioClip checkSoundGood;
    [SerializeField] private AudioClip checkSoundError;
    [SerializeField] private AudioClip closeSound;
    [SerializeField] private AudioClip deleteSound;
    [SerializeField] private GameObject water;
    [SerializeField] private Color textColor;
    [SerializeField] private DoorSound doorSound;

    private bool _isOpen;
    private bool _isCoolingDown;
    [SerializeField] AutoHighlight highlight;

    [SerializeField] private List<GameObject> objects = new List<GameObject>(); // the list of every game objects to disable and enable when passing to enigme

    void Start()
    {
        currentInput = "";
        isActivate = false;
        // The player may not exist yet; Update keeps looking for it.
        player = GameManager.Instance.playerController;
        keypadUI.SetActive(false);
        audioSource = GetComponent<AudioSource>();
        if (player)
        {
            // The hands are hidden together with the other listed objects while the keypad is
            // open.
            objects.Add(player.GetComponentInChildren<FPSHandsIK>().gameObject);
        }

    }

    private void Update()
    {
        // The player UI and hands may appear after Start, so each frame adds them; Contains keeps
        // them from being listed twice.
        if (GameManager.Instance.playerUI && !objects.Contains(GameManager.Instance.playerUI))
        {
            objects.Add(GameManager.Instance.playerUI);
        }


        if (!player)
        {
            player = FindAnyObjectByType<PlayerController>();
        }

        if (player &&  player.GetComponentInChildren<FPSHandsIK>() && !objects.Contains(player.GetComponentInChildren<FPSHandsIK>().gameObject))
        {
            objects.Add(player.GetComponentInChildren<FPSHandsIK>().gameObject);
        }
    }

    public void OpenKeypad()
    {
        // Refuses to open while a correct code is being processed, or within 0.5 s of a close, so
        // closing and reopening cannot happen back to back.
        if (isActivate || _isCoolingDown) return;
        _isOpen = true;
        // Places the canvas 0.2 units in front of its render camera.
        keypadUI.GetComponent<Canvas>().planeDistance = 0.2f;
        DisableObjects();
        if (player != null)
        {
            player.playerCantMove = true;
            player.rb.linearVelocity = Vector3.zero;
        }
        // Paired with PauseGame(false) in CloseKeypad.
        GameManager.Instance.PauseGame(true);
        keypadUI.SetActive(true);
        currentInput = "";
        UpdateScreen();

    }

    public void CloseKeypad()
    {
        // The _isOpen guard makes the unpause, sound and cooldown happen once per opening;
        // CheckCode also calls this.
        if (!_isOpen) return;
        _isOpen = false;
        if (keypadUI != null) keypadUI.SetActive(false);
        if (player != null)
        {
            player.playerCantMove = false;
        }
        GameManager.Instance.PauseGame(false);
        ReEnableObjects();
        audioSource.PlayOneShot(closeSound);
        StartCoroutine(CloseCooldown());
    }

    IEnumerator CloseCooldown()
    {
        _isCoolingDown = true;
        yield return new WaitForSeconds(0.5f);
        _isCoolingDown = false;

    }
    void DisableObjects()
    {
        foreach (GameObject obj in objects)
        {
            obj.SetActive(false);
        }
    }
    void ReEnableObjects()
    {
        foreach (GameObject obj in objects)
        {
            obj.SetActive(true);
        }
    }
    public void EnterDigit(string digit)
    {
        if (isActivate) return;

        // Input stops at the code's length, so with "1234" a fifth digit is ignored.
        if (currentInput.Length < correctCode.Length)
        {
            audioSource.PlayOneShot(keySound);
            currentInput += digit;
            UpdateScreen();
        }
    }

    public void DeleteDigit()
    {
        if (isActivate) return;

        if (currentInput.Length > 0)
        {
            audioSource.PlayOneShot(deleteSound);
            currentInput = currentInput.Substring(0, currentInput.Length - 1);
            UpdateScreen();
        }
    }

    public void CheckCode()
    {
        if (isActivate) return;
        if (currentInput == correctCode)
        {
            foreach (TMP_Text txt in screenText)
            {
                txt.text = "OK";
                txt.color = textColor;
            }

            Animator doorAnim = doorToOpen.GetComponent<Animator>();  //just door to open 
            // The door toggles, so the same correct code opens a closed door and closes an open
            // one; the close sound plays only in the second case.
            doorAnim.SetBool("isOpen", !doorAnim.GetBool("isOpen"));
            if(!doorAnim.GetBool("isOpen"))
            {
                doorSound.PlayCloseSound();
            }

            if (water)
            {
                WaterDown waterDown = water.GetComponent<WaterDown>();
                // The water alternates level on each success, and EnableDigiCode runs as the
                // callback once the water stops.
                if (!waterDown.isDown)
                {
                    waterDown.GoDown(EnableDigiCode); // descent water 
                }
                else
                {
                    waterDown.GoUP(EnableDigiCode);
                }
            }
            else StartCoroutine(ResetAfterAnim()); // return menu digi if not water 
                // Input stays locked until EnableDigiCode clears this flag after the water move or
                // the delay.
                isActivate = true;
            audioSource.PlayOneShot(checkSoundGood);
            highlight.SetGlowingStrenght(0f);
            CloseKeypad();
        }
        else
        {
            foreach (TMP_Text txt in screenText)
            {
                txt.text = "ERR";
                txt.color = Color.red;
            }
            audioSource.PlayOneShot(checkSoundError);
            // A wrong code clears the input, and ResetScreenColor blanks the ERR text one second
            // later.
            currentInput = "";
            Invoke(nameof(ResetScreenColor), 1f);
        }
    }
    IEnumerator ResetAfterAnim()
    {
        yield return new WaitForSeconds(2 / 3f);//2/3 of animation
        EnableDigiCode();
    }
    private void UpdateScreen()
    {
        if (screenText == null) return;

        foreach (TMP_Text txt in screenText)
        {
            txt.text = currentInput;
            txt.color = textColor;
        }
    }
    private void ResetScreenColor()
    {
        if (screenText == null) return;
        foreach (TMP_Text txt in screenText)
        {
            txt.color = textColor;
            txt.text = "";
        }
    }
    /// <summary>
    /// Each interaction toggles the keypad: it closes the keypad if open, otherwise it tries to
    /// open it.
    /// </summary>
    public void Interact(Inventory inventory)
    {
        if (_isOpen)
        {
            CloseKeypad();
            return;
        }
        OpenKeypad();

    }
    public void SetDoorToOpen(GameObject door)
    {
        doorToOpen = door;
    }
    /// <summary>
    /// Unlocks input and restores the highlight; it is called after the water move or the fixed
    /// delay.
    /// </summary>
    public void EnableDigiCode(){

        isActivate = false;
        currentInput = "";
        highlight.SetGlowingStrenght(0.3f);
        UpdateScreen();
    }
}

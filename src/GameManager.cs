/*
 * Persistent singleton that carries progress flags, XP and unlocked skills across scene loads. It
 * also holds references to the player, the weapon holder and the player UI. Each of these is
 * looked up by name or type whenever it is missing, including after a scene load destroys the old
 * one. PauseGame uses these references to freeze or resume play.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [Tooltip("DJ NOOOOOOOOOOOOVA")]
    public static GameManager Instance;
    public bool hasWatch = false;
    public bool finishedTuto = false;
    public bool cinematicProf = false;
    public bool hasSuit = false;
    public string previousScene = null;
    
    public bool firstDoor;
    public bool secondDoor;
    public List<SkillData> unlockedSkillNames = new List<SkillData>();

    public GameObject weapons;
    public PlayerController playerController;
    public GameObject playerUI;

    
    public int currentXP = 0;


    private void Awake()
    {
        // The first instance keeps itself across loads and resets its flags. hasWatch is set to
        // true here, which overrides the field's default of false. Later copies destroy
        // themselves, so scene duplicates never replace the first.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            finishedTuto = false;
            hasWatch = true;
            previousScene = null;
            firstDoor = false;
            secondDoor = false;

            if (!weapons) weapons = GameObject.Find("Header Weapon")?.gameObject;
            if (!playerController) playerController = FindFirstObjectByType<PlayerController>();
            if (!playerUI) playerUI = GameObject.Find("PlayerUI")?.gameObject;
        }
        else 
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Unity's bool conversion treats destroyed objects as false, so these lookups run again
        // after a scene change replaces the player or UI.
        if (!weapons) weapons = GameObject.Find("Header Weapon")?.gameObject;
        if (!playerController) playerController = FindFirstObjectByType<PlayerController>();
        if (!playerUI) playerUI = GameObject.Find("PlayerUI")?.gameObject;
    }

    public void PauseGame(bool theGameIsPaused, float timeScale = 0f)
    {
        // PauseGame(true) sets timeScale to 0, and PauseGame(true, 0.2f) slows time to 0.2.
        // PauseGame(false) restores 1 and ignores the timeScale argument.
        Time.timeScale = theGameIsPaused ? timeScale : 1f;
        Cursor.visible = theGameIsPaused;
        Cursor.lockState = theGameIsPaused ? CursorLockMode.None : CursorLockMode.Locked;
        // While paused, the weapon holder is hidden and player input is disabled. All player
        // sounds are stopped in both directions.
        weapons.SetActive(!theGameIsPaused);
        playerController.GetComponent<PlayerAudio>().StopAllSounds();
        playerController.enabled = !theGameIsPaused;
    }

}

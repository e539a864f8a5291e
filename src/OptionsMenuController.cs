/*
 * Keeps the options menu, the saved preferences and the live engine settings in step. At Awake it
 * fills the quality dropdown from the engine's quality levels and loads each saved value, or its
 * default, into the widgets without raising their events. It then applies those values and only
 * afterwards subscribes to the widget events. From then on each change is applied, shown and
 * written straight to PlayerPrefs. Volume goes to the audio listener and look sensitivity to the
 * menu head-look component. Fullscreen goes to the screen and quality to the quality settings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuController : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs keys. Renaming one loses the value stored under the old key.
    /// </summary>
    private const string k_MasterVolumeKey = "Options_MasterVolume";
    private const string k_LookSensitivityKey = "Options_LookSensitivity";
    private const string k_FullscreenKey = "Options_Fullscreen";
    private const string k_QualityIndexKey = "Options_QualityIndex";

    [Header("UI References")]
    [SerializeField] private Slider m_MasterVolumeSlider;
    [SerializeField] private TextMeshProUGUI m_MasterVolumeValueText;
    [SerializeField] private Slider m_LookSensitivitySlider;
    [SerializeField] private TextMeshProUGUI m_LookSensitivityValueText;
    [SerializeField] private Toggle m_FullscreenToggle;
    [SerializeField] private TMP_Dropdown m_QualityDropdown;

    [Header("Gameplay References")]
    [SerializeField] private MenuHeadLook m_MenuHeadLook;

    [Header("Defaults")]
    [SerializeField, Range(0f, 1f)] private float m_DefaultMasterVolume = 1f;
    [SerializeField] private float m_DefaultLookSensitivity = 0.08f;
    [SerializeField] private bool m_DefaultFullscreen = true;

    private bool m_IsInitialized;

    private void Awake()
    {
        // The dropdown must hold its options before LoadSettings selects an index. Listeners are
        // added last so that loading does not save the values back.
        SetupQualityDropdown();
        LoadSettings();
        RegisterEvents();
        m_IsInitialized = true;
    }

    /// <summary>
    /// Recomputes the value labels from whatever the sliders hold, each time the menu is shown.
    /// </summary>
    private void OnEnable()
    {
        RefreshUI();
    }

    private void OnDestroy()
    {
        UnregisterEvents();
    }

    private void RegisterEvents()
    {
        if (m_MasterVolumeSlider != null)
        {
            m_MasterVolumeSlider.onValueChanged.AddListener(OnMasterVolumeChanged);
        }

        if (m_LookSensitivitySlider != null)
        {
            m_LookSensitivitySlider.onValueChanged.AddListener(OnLookSensitivityChanged);
        }

        if (m_FullscreenToggle != null)
        {
            m_FullscreenToggle.onValueChanged.AddListener(OnFullscreenChanged);
        }

        if (m_QualityDropdown != null)
        {
            m_QualityDropdown.onValueChanged.AddListener(OnQualityChanged);
        }
    }

    private void UnregisterEvents()
    {
        if (m_MasterVolumeSlider != null)
        {
            m_MasterVolumeSlider.onValueChanged.RemoveListener(OnMasterVolumeChanged);
        }

        if (m_LookSensitivitySlider != null)
        {
            m_LookSensitivitySlider.onValueChanged.RemoveListener(OnLookSensitivityChanged);
        }

        if (m_FullscreenToggle != null)
        {
            m_FullscreenToggle.onValueChanged.RemoveListener(OnFullscreenChanged);
        }

        if (m_QualityDropdown != null)
        {
            m_QualityDropdown.onValueChanged.RemoveListener(OnQualityChanged);
        }
    }

    private void SetupQualityDropdown()
    {
        if (m_QualityDropdown == null)
        {
            return;
        }

        m_QualityDropdown.ClearOptions();
        m_QualityDropdown.AddOptions(new List<string>(QualitySettings.names));
    }

    private void LoadSettings()
    {
        float savedMasterVolume = PlayerPrefs.GetFloat(k_MasterVolumeKey, m_DefaultMasterVolume);
        float savedLookSensitivity = PlayerPrefs.GetFloat(k_LookSensitivityKey, m_DefaultLookSensitivity);
        // Fullscreen is stored as 1 or 0, and any other stored integer reads as windowed.
        bool savedFullscreen = PlayerPrefs.GetInt(k_FullscreenKey, m_DefaultFullscreen ? 1 : 0) == 1;
        // With nothing saved, the level the engine is already using is kept.
        int savedQualityIndex = PlayerPrefs.GetInt(k_QualityIndexKey, QualitySettings.GetQualityLevel());

        if (m_MasterVolumeSlider != null)
        {
            m_MasterVolumeSlider.SetValueWithoutNotify(savedMasterVolume);
        }

        if (m_LookSensitivitySlider != null)
        {
            m_LookSensitivitySlider.SetValueWithoutNotify(savedLookSensitivity);
        }

        if (m_FullscreenToggle != null)
        {
            m_FullscreenToggle.SetIsOnWithoutNotify(savedFullscreen);
        }

        if (m_QualityDropdown != null)
        {
            // Keeps the index inside the dropdown: a saved 7 with four levels becomes 3. With no
            // levels, the upper bound is held at 0 rather than -1.
            savedQualityIndex = Mathf.Clamp(savedQualityIndex, 0, Mathf.Max(0, QualitySettings.names.Length - 1));
            m_QualityDropdown.SetValueWithoutNotify(savedQualityIndex);
        }

        ApplyMasterVolume(savedMasterVolume);
        ApplyLookSensitivity(savedLookSensitivity);
        ApplyFullscreen(savedFullscreen);
        ApplyQuality(savedQualityIndex);
        RefreshUI();
    }

    private void RefreshUI()
    {
        if (m_MasterVolumeSlider != null)
        {
            UpdateMasterVolumeText(m_MasterVolumeSlider.value);
        }

        if (m_LookSensitivitySlider != null)
        {
            UpdateLookSensitivityText(m_LookSensitivitySlider.value);
        }
    }

    private void OnMasterVolumeChanged(float value)
    {
        ApplyMasterVolume(value);
        UpdateMasterVolumeText(value);
        SaveFloat(k_MasterVolumeKey, value);
    }

    private void OnLookSensitivityChanged(float value)
    {
        ApplyLookSensitivity(value);
        UpdateLookSensitivityText(value);
        SaveFloat(k_LookSensitivityKey, value);
    }

    private void OnFullscreenChanged(bool isFullscreen)
    {
        if (!m_IsInitialized)
        {
            return;
        }

        ApplyFullscreen(isFullscreen);
        SaveInt(k_FullscreenKey, isFullscreen ? 1 : 0);
    }

    private void OnQualityChanged(int qualityIndex)
    {
        if (!m_IsInitialized)
        {
            return;
        }

        ApplyQuality(qualityIndex);
        SaveInt(k_QualityIndexKey, qualityIndex);
    }

    private void ApplyMasterVolume(float value)
    {
        // Clamped to 0..1, the range of the global listener volume, whatever the slider's limits.
        AudioListener.volume = Mathf.Clamp01(value);
    }

    private void ApplyLookSensitivity(float value)
    {
        if (m_MenuHeadLook != null)
        {
            // The head-look component raises anything below 0.001 to 0.001, so the applied value
            // can differ from the saved one.
            m_MenuHeadLook.SetLookSensitivity(value);
        }
    }

    private void ApplyFullscreen(bool isFullscreen)
    {
        Screen.fullScreen = isFullscreen;
    }

    private void ApplyQuality(int qualityIndex)
    {
        // Passing true also applies the level's expensive changes, such as anti-aliasing, at once.
        QualitySettings.SetQualityLevel(qualityIndex, true);
    }

    private void UpdateMasterVolumeText(float value)
    {
        if (m_MasterVolumeValueText != null)
        {
            // A value of 0.756 shows as 76%.
            int percent = Mathf.RoundToInt(value * 100f);
            m_MasterVolumeValueText.text = percent + "%";
        }
    }

    private void UpdateLookSensitivityText(float value)
    {
        if (m_LookSensitivityValueText != null)
        {
            // Always two decimals: 0.08 shows as 0.08 and 1 as 1.00.
            m_LookSensitivityValueText.text = value.ToString("0.00");
        }
    }

    private void SaveFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
        // Written to disk on every change, not only at shutdown.
        PlayerPrefs.Save();
    }

    private void SaveInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}

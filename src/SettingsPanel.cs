/*
 * Shows three volume sliders whose every change is pushed to the audio service together, with
 * percentage labels. Open loads the current values and the back action, and Close saves the
 * settings, hides the panel and runs that action.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class SettingsPanel : MonoBehaviour
{
    [SerializeField] private Slider masterSlider, musicSlider, effectsSlider;
    [SerializeField] private TMP_Text masterValue, musicValue, effectsValue;
    [SerializeField] private Button backButton;
    private AudioMixerService service;
    private Action onBack;

    private void Awake()
    {
        masterSlider.onValueChanged.AddListener(Change);
        musicSlider.onValueChanged.AddListener(Change);
        effectsSlider.onValueChanged.AddListener(Change);
        backButton.onClick.AddListener(Close);
    }

    public void Open(AudioMixerService audio, Action back)
    {
        service = audio; onBack = back;
        // Setting values without notify keeps loading from calling Change and writing the volumes
        // back.
        masterSlider.SetValueWithoutNotify(service.Settings.masterVolume);
        musicSlider.SetValueWithoutNotify(service.Settings.musicVolume);
        effectsSlider.SetValueWithoutNotify(service.Settings.soundEffectsVolume);
        UpdateLabels();
        gameObject.SetActive(true);
        masterSlider.Select();
    }

    private void Change(float value)
    {
        // Slider events arriving before Open supplies a service are ignored.
        if (service == null) return;
        service.SetVolumes(masterSlider.value, musicSlider.value, effectsSlider.value);
        UpdateLabels();
    }

    private void UpdateLabels()
    {
        // Slider values become whole percentages, for example 0.754 gives "75%".
        masterValue.text = $"{Mathf.RoundToInt(masterSlider.value * 100f)}%";
        musicValue.text = $"{Mathf.RoundToInt(musicSlider.value * 100f)}%";
        effectsValue.text = $"{Mathf.RoundToInt(effectsSlider.value * 100f)}%";
    }

    public void Close()
    {
        service?.Save(); gameObject.SetActive(false);
        // The callback is cleared before it is invoked, so a second Close does not run it again.
        var callback = onBack; onBack = null; callback?.Invoke();
    }
    /// <summary>
    /// Saving on disable also covers a panel hidden without Close.
    /// </summary>
    private void OnDisable() => service?.Save();
}

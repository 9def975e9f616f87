using TMPro;
using UnityEngine;

/// <summary>The splash: runs the bootstrap, shows its status and leaves for the main menu once it is complete.</summary>
public sealed class SplashScreen : MonoBehaviour
{
    [SerializeField] private GameBootstrap bootstrap;
    [SerializeField] private TMP_Text status;

    private void Start() => StartCoroutine(bootstrap.Run());

    private void Update()
    {
        status.text = $"{bootstrap.Status} {Mathf.RoundToInt(bootstrap.Progress * 100f)}%";
        if (bootstrap.IsComplete && !SceneLoader.IsLoading) SceneLoader.LoadScene("MainMenuScene");
    }
}

using UnityEngine;

/// <summary>One place for the menus' exit to the main menu.
/// The restaurant save below is skipped when there is no <see cref="DeliveryManager.Instance"/>.</summary>
public sealed class MainMenuShortcut : MonoBehaviour
{
    public static void ReturnToMainMenu()
    {
        // Ignored while a load is underway, so repeated clicks never save or load twice.
        if (SceneLoader.IsLoading) return;

        if (DeliveryManager.Instance != null)
        {
            DeliveryManager.Instance.SaveRestaurantLayout();
        }

        // Only active services are found; a disabled one already saved from its OnDisable.
        foreach (var settings in FindObjectsByType<AudioMixerService>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            settings.Save();
        }

        GameplayModalPause.ResetForSceneChange();
        SceneLoader.LoadScene("MainMenuScene");
    }
}

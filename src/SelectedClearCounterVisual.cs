/*
 * Turns a counter's highlight objects on when the player's selected counter is this one and off
 * otherwise. It subscribes in Start and unsubscribes in OnDestroy; with no player instance it
 * disables itself.
 */
using UnityEngine;

public class SelectedClearCounterVisual : MonoBehaviour
{
    [SerializeField] private BaseCounter baseCounter;
    [SerializeField] private GameObject[] visualGameObjectArray;

    private void Start()
    {
        if (Player.Instance == null) { enabled = false; return; }
        Player.Instance.OnSelectedCounterChanged += Instance_OnSelectedCounterChanged;
    }

    private void OnDestroy()
    {
        if (Player.Instance != null) Player.Instance.OnSelectedCounterChanged -= Instance_OnSelectedCounterChanged;
    }

    private void Instance_OnSelectedCounterChanged(object sender, Player.OnSelectedcounterChangedEventArgs e)
    {
        // A null selection or another counter hides the visuals.
        if (e.selectedClearCounter == baseCounter)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        foreach (GameObject visualGameObject in visualGameObjectArray)
        {
            visualGameObject.SetActive(true);
        }
    }
    private void Hide()
    {
        foreach (GameObject visualGameObject in visualGameObjectArray)
        {
            visualGameObject.SetActive(false);
        }
    }
}

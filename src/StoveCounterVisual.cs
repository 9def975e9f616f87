/*
 * Shows the stove object and its particles while the stove counter's fry state is anything but
 * Idle, and hides them when it is Idle. The stove counter's state-change event drives this.
 */
using UnityEngine;

public class StoveCounterVisual : MonoBehaviour
{
    [SerializeField] private StoveCounter stoveCounter;

    [SerializeField] private GameObject stoveGameObject;
    [SerializeField] private GameObject particlesGameObject;

    private void Start()
    {
        // Until the first event arrives, both objects keep whatever active state the scene gave
        // them.
        stoveCounter.OnCurrentFryingStateChange += StoveCounter_OnCurrentFryingStateChanged;
    }

    private void StoveCounter_OnCurrentFryingStateChanged(object sender, StoveCounter.OnCurrentFryingStateChangeArgs e)
    {
        bool showVisual = e.fryState != StoveCounter.FryState.Idle;

        stoveGameObject.SetActive(showVisual);
        particlesGameObject.SetActive(showVisual);
    }
}

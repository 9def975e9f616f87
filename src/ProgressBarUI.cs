/*
 * Mirrors an IHasProgress component on a referenced object as a fill bar that starts empty and
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarUI : MonoBehaviour
{
    [SerializeField] private Image barImage;
    [SerializeField] private GameObject hasProgressGameObject;

    private IHasProgress hasProgress;

    private void Start()
    {
        hasProgress = hasProgressGameObject.GetComponent<IHasProgress>();
        hasProgress.OnProgressChange += IHasProgress_OnProgressBarChange;
        barImage.fillAmount = 0f;
        barImage.color = new Color(0.961f, 0.620f, 0.071f);
        Hide();

    }

    private void IHasProgress_OnProgressBarChange(object sender, IHasProgress.OnProgressChangeEventArgs e)
    {
        barImage.fillAmount = e.progressNormalized;
        // Hidden at exactly 0 or 1 and shown for anything between; deactivating this object does
        // not unsubscribe, so later events still show it again.
        if(e.progressNormalized == 0f || e.progressNormalized == 1f)
        {
            Hide();

        }
        else { Show(); }
    }

    private void Show()
    {
        gameObject.SetActive(true);
    }
    private void Hide()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Shows a timed feedback popup. Show fills and raises the panel, and the owner must call Tick each
 * frame so the panel hides 3.5 seconds later.
 */
using TMPro;
using UnityEngine;

public sealed class CustomerFeedbackView : MonoBehaviour
{
    [SerializeField] private GameObject customerFeedbackPanel;
    [SerializeField] private TextMeshProUGUI customerFeedbackText;
    private float feedbackVisibleUntil;

    public void Hide() { customerFeedbackPanel.SetActive(false); }

    public void Tick()
    {
        if (customerFeedbackPanel.activeSelf && Time.time >= feedbackVisibleUntil) Hide();
    }

    public void Show(string heading, string detail, Color color)
    {
        if (customerFeedbackText == null) return;
        // The detail line is drawn at 75% size under the heading.
        customerFeedbackText.text = heading + "\n<size=75%>" + detail + "</size>";
        customerFeedbackText.color = color;
        customerFeedbackPanel.SetActive(true);
        // The last sibling draws on top of the other UI.
        customerFeedbackPanel.transform.SetAsLastSibling();
        feedbackVisibleUntil = Time.time + 3.5f;
    }
}

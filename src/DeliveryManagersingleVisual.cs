/*
 * Draws one order ticket. SetRecipeSO fills in the name, ingredient icons and dish icon and starts
 * a patience timer, and Update then drains the timer bar each frame. The bar changes colour in
 * three bands. Once patience runs out, the bar hides and the angry-client icon appears.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using KitchenRivals.UI;

public class DeliveryManagersingleVisual : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI recipeNameText;
    [SerializeField] private Transform iconContainner;
    [SerializeField] private Transform iconTemplate;
    [SerializeField] private Transform remainingTimeBar;
    [SerializeField] private Transform angryClientIcon;
    [SerializeField] private Transform orderIcon;
    private float requestTime; private float totalPatience; private Image remainingTimeBarImage;
    /// <summary>
    /// The template is hidden so only its clones appear, and the bar's Image is cached for the
    /// per-frame updates.
    /// </summary>
    private void Awake() { iconTemplate.gameObject.SetActive(false); angryClientIcon.gameObject.SetActive(false); remainingTimeBarImage = remainingTimeBar.GetComponent<Image>(); }

    private void Update()
    {
        HandleRemainingTimeBar();
    }

    public void SetRecipeSO(RecipeSO recipeSO, float recipeRequestTime, string customerName, int menuPrice, float patienceSeconds)
    {
        recipeNameText.text = HudTextFormatter.FormatOrder(recipeSO.recipeName, menuPrice, customerName);
        recipeNameText.enableAutoSizing = true;
        recipeNameText.fontSizeMin = 12f;
        recipeNameText.fontSizeMax = 18f;
        recipeNameText.overflowMode = TextOverflowModes.Ellipsis;
        requestTime = recipeRequestTime;
        // Patience has a 10-second floor, so 8 becomes 10.
        totalPatience = Mathf.Max(10f, patienceSeconds);
        remainingTimeBarImage.color = new Color(.063f,.725f,.506f);
        remainingTimeBarImage.enabled = true;
        remainingTimeBarImage.fillAmount = 1f;
        angryClientIcon.gameObject.SetActive(false);
        // Removes icons left from an earlier order but keeps the template, so a reused ticket does
        // not pile up icons.
        foreach (Transform child in iconContainner)
        {if (child == iconTemplate) continue;Destroy(child.gameObject);}
        

        foreach (KitchenObjectSO kitchenObjectSO in recipeSO.kitchenObjectSOList)
        {
            Transform iconTransform = Instantiate(iconTemplate, iconContainner);
            iconTransform.gameObject.SetActive(true);
            iconTransform.GetComponent<Image>().sprite = kitchenObjectSO.iconSprite;
        }

        orderIcon.GetComponent<Image>().sprite = recipeSO.icon;

    }
    
    private void HandleRemainingTimeBar()
    {
        // totalPatience stays zero until SetRecipeSO runs, so an unset ticket draws nothing and
        // avoids dividing by zero.
        if (totalPatience <= 0f) return;
        // The share of patience left: 40 seconds of patience with 30 elapsed gives 0.25.
        float normalized = Mathf.Clamp01((totalPatience - (Time.time - requestTime)) / totalPatience);
        remainingTimeBarImage.fillAmount = normalized;
        if (normalized <= 0f) { remainingTimeBarImage.enabled = false; angryClientIcon.gameObject.SetActive(true); return; }
        // The bands are 0.25 or less, up to 0.55, and above 0.55; for example, 0.5 uses the middle
        // colour.
        if (normalized <= .25f) remainingTimeBarImage.color = new Color(.937f,.267f,.267f);
        else if (normalized <= .55f) remainingTimeBarImage.color = new Color(.961f,.620f,.071f);
        else remainingTimeBarImage.color = new Color(.063f,.725f,.506f);
    }
}

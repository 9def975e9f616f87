/*
 * Shows the details panel for one establishment site and routes its buttons back to the caller.
 * Show stores the location, its owned flag and three callbacks, fills each wired text field, and
 * sets the buy button's label and interactable state. The buttons bound in Awake then read that
 * stored state, so the buy button calls the sign callback for an owned site and the buy callback
 * otherwise. Hide only deactivates the panel and keeps the stored state.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PropertyInspectorUI : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private GameObject rootPanel;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI districtText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private TextMeshProUGUI populationText;
    [SerializeField] private TextMeshProUGUI rushWavesText;
    [SerializeField] private TextMeshProUGUI socialTierText;
    [SerializeField] private TextMeshProUGUI tipsToleranceText;
    [SerializeField] private Button buyButton;
    [SerializeField] private TextMeshProUGUI buyButtonText;
    [SerializeField] private Button focusButton;
    [SerializeField] private Button closeButton;

    /// <summary>
    /// Set by each Show call and read by the button handlers; they persist after Hide until the
    /// next Show replaces them.
    /// </summary>
    private EstablishmentLocationSO currentLocation;
    private Action<EstablishmentLocationSO> onBuyConfirmed;
    private Action<EstablishmentLocationSO> onFocusRequested;
    private Action<EstablishmentLocationSO> onSignRequested;
    private bool currentIsOwned;

    private void Awake()
    {
        // Clearing runtime listeners first leaves exactly one runtime HandleBuy binding on this
        // button.
        if (buyButton != null)
        {
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(HandleBuy);
        }

        if (focusButton != null)
        {
            focusButton.onClick.RemoveAllListeners();
            focusButton.onClick.AddListener(HandleFocus);
        }

        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(Hide);
        }
    }

    /// <param name="ownsAnotherLocation">
    /// True when the player already runs a different establishment. The buy
    /// control then shows disabled rather than offering a purchase the
    /// tycoon's one-building rule would reject when pressed.
    /// </param>
    /// <param name="signCallback">
    /// Invoked instead of the buy callback when the establishment is already
    /// owned. Renaming is not a land purchase, so it must not be priced as one.
    /// </param>
    public void Show(EstablishmentLocationSO location, bool isOwned, int playerCoins, Action<EstablishmentLocationSO> buyCallback, Action<EstablishmentLocationSO> focusCallback, bool ownsAnotherLocation = false, Action<EstablishmentLocationSO> signCallback = null)
    {
        // Every call replaces all three callbacks, so passing null leaves that button doing
        // nothing.
        currentLocation = location;
        currentIsOwned = isOwned;
        onBuyConfirmed = buyCallback;
        onFocusRequested = focusCallback;
        onSignRequested = signCallback;

        if (rootPanel != null)
        {
            rootPanel.SetActive(true);
            // Parked peers in the popup layer stack in scene order, so without this
            // a previously opened inspector renders in front of this one.
            rootPanel.transform.SetAsLastSibling();
        }

        if (titleText != null)
        {
            titleText.text = location.displayName.ToUpper();
        }

        if (districtText != null)
        {
            districtText.text = "DISTRICT: " + location.districtName.ToUpper() + "  /  CITY: " + CityManager.CityName.ToUpperInvariant();
        }

        if (descriptionText != null)
        {
            descriptionText.text = location.districtDescription;
        }

        if (priceText != null)
        {
            // Example: an unowned site priced 1500 reads "PURCHASE PRICE: $1500 COINS" in orange,
            // while an owned one reads as owned in green.
            priceText.text = isOwned ? "STATUS: OWNED PROPERTY" : string.Format("PURCHASE PRICE: ${0} COINS", location.purchasePrice);
            priceText.color = isOwned ? new Color(0.1f, 0.9f, 0.4f) : new Color(1f, 0.62f, 0.08f);
        }

        if (populationText != null)
        {
            // With a multiplier of 1.5 and 4 orders, this reads "1.5x customer rate (4 max
            // orders)".
            populationText.text = $"<b>Population Flow:</b> {location.populationMultiplier:0.0}x customer rate ({location.maxConcurrentOrders} max orders)";
        }

        if (rushWavesText != null)
        {
            // A null wave list counts as zero waves, and the count picks the plural: 1 gives
            // "Surge", while 0 or 3 give "Surges".
            int waveCount = location.rushWaves != null ? location.rushWaves.Count : 0;
            rushWavesText.text = $"<b>Rush Hours:</b> {waveCount} Demand Surge{(waveCount == 1 ? "" : "s")} during the day";
        }

        if (socialTierText != null)
        {
            socialTierText.text = $"<b>Citizen Culture:</b> {FormatTier(location.socialTier)}";
        }

        if (tipsToleranceText != null)
        {
            tipsToleranceText.text = $"<b>Economics:</b> Tips {location.tipMultiplier:0.0}x | Delay Tolerance {location.patienceMultiplier:0.0}x";
        }

        // Every branch shows the buy button, and ownership is checked first, so an owned site
        // offers the sign change even when ownsAnotherLocation is also true.
        if (buyButton != null)
        {
            if (isOwned)
            {
                buyButton.gameObject.SetActive(true);
                buyButton.interactable = true;
                if (buyButtonText != null)
                {
                    buyButtonText.text = "CHANGE THE SIGN";
                }
            }
            else if (ownsAnotherLocation)
            {
                buyButton.gameObject.SetActive(true);
                // The button is left visible but disabled, so the player sees why no purchase is
                // offered.
                buyButton.interactable = false;
                if (buyButtonText != null)
                {
                    buyButtonText.text = "ONE ESTABLISHMENT ONLY";
                }
            }
            else
            {
                buyButton.gameObject.SetActive(true);
                // Example: 1400 coins against a 1500 price disables the button and labels it
                // "INSUFFICIENT COINS ($1500)", while exactly 1500 coins is enough.
                bool canAfford = playerCoins >= location.purchasePrice;
                buyButton.interactable = canAfford;
                if (buyButtonText != null)
                {
                    buyButtonText.text = canAfford ? $"BUY PROPERTY (${location.purchasePrice})" : $"INSUFFICIENT COINS (${location.purchasePrice})";
                }
            }
        }

        if (focusButton != null)
        {
            focusButton.gameObject.SetActive(true);
            // The label is looked up on each call, taking the first TextMeshProUGUI found on the
            // button or its children.
            TextMeshProUGUI focusLabel = focusButton.GetComponentInChildren<TextMeshProUGUI>();
            if (focusLabel != null)
            {
                focusLabel.text = isOwned ? "ENTER RESTAURANT" : "LOCATE ON MAP";
            }
        }
    }

    public void Hide()
    {
        if (rootPanel != null)
        {
            rootPanel.SetActive(false);
        }
    }

    private void HandleBuy()
    {
        // Guards against a click that arrives before any Show call.
        if (currentLocation == null)
        {
            return;
        }

        // Uses the owned flag captured at Show rather than a fresh lookup, so the action matches
        // the label on the button.
        if (currentIsOwned)
        {
            onSignRequested?.Invoke(currentLocation);
            return;
        }

        onBuyConfirmed?.Invoke(currentLocation);
    }

    /// <summary>
    /// Focus calls the same callback whatever the ownership; only its label changes between
    /// entering and locating.
    /// </summary>
    private void HandleFocus()
    {
        if (currentLocation != null)
        {
            onFocusRequested?.Invoke(currentLocation);
        }
    }

    private static string FormatTier(SocialTier tier)
    {
        // Tiers without a case fall back to the enum name.
        switch (tier)
        {
            case SocialTier.StudentCasual: return "Casual / Student (High tolerance, lower tips)";
            case SocialTier.SuburbanFamily: return "Suburban Family (Moderate tips & patience)";
            case SocialTier.DowntownCommercial: return "Downtown Business (Higher tips, fast service expected)";
            case SocialTier.GourmetLuxury: return "Luxury Elite (Massive tips, strict delay tolerance)";
            default: return tier.ToString();
        }
    }
}

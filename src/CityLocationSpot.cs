/*
 * Shows a clickable map pin for a purchasable location. Awake instantiates the pin prefab under
 * this object, placing it at the location's offset. It then rebinds the text, badge, button and
 * background fields to children found by name under "PinCard", replacing what was set in the
 * inspector. Setup fills those from the location data and ownership, and ApplyBranding can later
 * recolor and rename them. LateUpdate turns the pin's canvas to match the camera's facing. Pointer
 * clicks and button clicks both go through TriggerClick to the Setup callback, or to a CityManager
 * found in the scene when no callback is set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CityLocationSpot : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private EstablishmentLocationSO locationData;
    [SerializeField] private GameObject pinModel;
    [SerializeField] private GameObject ownedBadge;
    [SerializeField] private Canvas worldCanvas;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private TextMeshProUGUI tierText;
    [SerializeField] private Button selectButton;
    [SerializeField] private Image pinBackground;

    private Camera mainCam;
    private GameObject pinInstance;

    public EstablishmentLocationSO LocationData => locationData;
    public event Action<CityLocationSpot> OnSpotClicked;

    void Awake()
    {
        mainCam = Camera.main;
        SpawnPinFromPrefab();

        // By this point selectButton is the Button on the spawned PinCard, or the inspector value
        // if no PinCard was found.
        if (selectButton != null)
        {
            // Clears listeners added from code so that a click reaches TriggerClick only once
            // through this button.
            selectButton.onClick.RemoveAllListeners();
            selectButton.onClick.AddListener(TriggerClick);
        }
    }

    private void SpawnPinFromPrefab()
    {
        // Returns early when there is no prefab or a pin already exists, so a repeat call is a
        // no-op.
        if (pinModel == null || pinInstance != null)
        {
            return;
        }

        pinInstance = Instantiate(pinModel, transform);
        pinInstance.name = pinModel.name;
        // Uses the serialized locationData available at Awake; a later Setup with different data
        // does not move the pin.
        pinInstance.transform.localPosition = locationData != null ? locationData.pinWorldOffset : Vector3.zero;
        pinInstance.transform.localRotation = Quaternion.identity;
        pinInstance.transform.localScale = pinModel.transform.localScale;

        // Searches inactive children too, and replaces the serialized canvas, possibly with null.
        worldCanvas = pinInstance.GetComponentInChildren<Canvas>(true);
        if (worldCanvas != null && mainCam != null)
        {
            worldCanvas.worldCamera = mainCam;
        }

        Transform pinCard = pinInstance.transform.Find("PinCard");
        // Without a PinCard child, the labels, badge, button and background keep their inspector
        // values.
        if (pinCard == null)
        {
            return;
        }

        nameText = FindText(pinCard, "NameText");
        tierText = FindText(pinCard, "TierText");
        priceText = FindText(pinCard, "PriceText");
        Transform badge = pinCard.Find("OwnedBadge");
        ownedBadge = badge != null ? badge.gameObject : null;
        selectButton = pinCard.GetComponent<Button>();
        pinBackground = pinCard.GetComponent<Image>();
    }

    private static TextMeshProUGUI FindText(Transform card, string childName)
    {
        Transform child = card.Find(childName);
        return child != null ? child.GetComponent<TextMeshProUGUI>() : null;
    }

    void LateUpdate()
    {
        if (worldCanvas != null && mainCam != null)
        {
            // Copies the camera's forward direction rather than aiming at the camera's position,
            // so every pin faces the same way.
            worldCanvas.transform.forward = mainCam.transform.forward;
        }
    }

    public void Setup(EstablishmentLocationSO data, bool isOwned, Action<CityLocationSpot> clickCallback)
    {
        locationData = data;
        // Assigning the event replaces any earlier subscribers, and a null callback makes
        // TriggerClick fall back to the CityManager.
        OnSpotClicked = clickCallback;

        if (nameText != null)
        {
            nameText.text = data != null ? data.displayName.ToUpper() : "UNKNOWN";
        }

        if (priceText != null)
        {
            // For example, a price of 250 shows "$250", and missing data shows "$0".
            priceText.text = isOwned ? "OWNED" : $"${(data != null ? data.purchasePrice : 0)}";
            priceText.color = isOwned ? new Color(0.1f, 0.9f, 0.4f) : new Color(1f, 0.6f, 0.1f);
        }

        if (tierText != null)
        {
            tierText.text = data != null ? FormatTier(data.socialTier) : "";
        }

        if (ownedBadge != null)
        {
            ownedBadge.SetActive(isOwned);
        }

        if (pinBackground != null)
        {
            pinBackground.color = isOwned
                ? new Color(0.08f, 0.45f, 0.25f, 0.95f)
                : new Color(0.08f, 0.14f, 0.22f, 0.95f);
        }
    }

    public void ApplyBranding(Color brandColor, string restaurantName)
    {
        if (pinBackground != null)
        {
            // Keeps the same 0.95 alpha that Setup uses, whatever alpha brandColor has.
            pinBackground.color = new Color(brandColor.r, brandColor.g, brandColor.b, 0.95f);
        }

        // A blank name leaves the text from Setup in place. Invariant casing is used here, unlike
        // the culture-dependent ToUpper in Setup.
        if (nameText != null && !string.IsNullOrWhiteSpace(restaurantName))
        {
            nameText.text = restaurantName.ToUpperInvariant();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        TriggerClick();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (pinBackground != null)
        {
            // Enlarges the card by 12% on hover. Exit resets the scale to one, which discards any
            // other scale set on it.
            pinBackground.transform.localScale = Vector3.one * 1.12f;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (pinBackground != null)
        {
            pinBackground.transform.localScale = Vector3.one;
        }
    }

    public void TriggerClick()
    {
        // The Setup callback takes precedence; the scene search only runs when no callback is set.
        if (OnSpotClicked != null)
        {
            OnSpotClicked.Invoke(this);
            return;
        }

        CityManager manager = FindAnyObjectByType<CityManager>();
        if (manager != null)
        {
            manager.OnSpotSelected(this);
        }
    }

    private static string FormatTier(SocialTier tier)
    {
        switch (tier)
        {
            case SocialTier.StudentCasual: return "Casual / Student";
            case SocialTier.SuburbanFamily: return "Suburban Family";
            case SocialTier.DowntownCommercial: return "Downtown Business";
            case SocialTier.GourmetLuxury: return "Luxury Elite";
            // Tiers without a label here show their enum name.
            default: return tier.ToString();
        }
    }
}

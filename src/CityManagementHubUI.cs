/*
 * Shows one of four modal panels at a time and keeps a coin label in step with the profile held by
 * ProfileService. Start hands ProfileService the catalog's profile factory and then reads the
 * current profile. Each Open call hides every panel, shows its own, and rereads the profile so the
 * balance is current. The shared close button hides all four.
 */
using KitchenRivals.Persistence;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simple management hub with four modal panels (menu, staff, upgrades,
/// trends). Opening one closes the others; each open refreshes the coin
/// balance from the current profile.
/// </summary>
public class CityManagementHubUI : MonoBehaviour
{
    [Header("Persistence & Catalog")]
    [SerializeField] private GameContentCatalogSO catalog;

    [Header("Modal Root Panels")]
    [SerializeField] private GameObject menuModal;
    [SerializeField] private GameObject staffModal;
    [SerializeField] private GameObject upgradesModal;
    [SerializeField] private GameObject trendsModal;

    [Header("Common References")]
    [SerializeField] private TextMeshProUGUI modalTitleText;
    [SerializeField] private TextMeshProUGUI coinsText;
    [SerializeField] private TextMeshProUGUI feedbackText;
    [SerializeField] private Transform itemContainer;
    [SerializeField] private Button closeButton;

    private RestaurantProfile profile;

    private void Start()
    {
        // Configure runs before Current is read; the catalog must be assigned in the inspector,
        // since its balance supplies the factory.
        ProfileService.Configure(catalog.balance.CreateProfile);
        profile = ProfileService.Current;
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(CloseAllModals);
        }
    }

    public void OpenMenuModal()
    {
        // Hiding everything first is what keeps the panels mutually exclusive.
        CloseAllModals();
        if (menuModal != null) menuModal.SetActive(true);
        RefreshProfile();
    }

    public void OpenStaffModal()
    {
        CloseAllModals();
        if (staffModal != null) staffModal.SetActive(true);
        RefreshProfile();
    }

    public void OpenUpgradesModal()
    {
        CloseAllModals();
        if (upgradesModal != null) upgradesModal.SetActive(true);
        RefreshProfile();
    }

    public void OpenTrendsModal()
    {
        CloseAllModals();
        if (trendsModal != null) trendsModal.SetActive(true);
        RefreshProfile();
    }

    /// <summary>
    /// Unassigned panels are skipped, so any of the four may be left empty.
    /// </summary>
    public void CloseAllModals()
    {
        if (menuModal != null) menuModal.SetActive(false);
        if (staffModal != null) staffModal.SetActive(false);
        if (upgradesModal != null) upgradesModal.SetActive(false);
        if (trendsModal != null) trendsModal.SetActive(false);
    }

    private void RefreshProfile()
    {
        profile = ProfileService.Current;
        // Rereads Current so coins changed elsewhere appear; for example, 250 coins display as
        // "$250".
        if (coinsText != null) coinsText.text = $"${profile.coins}";
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using KitchenRivals.Cloud;
using KitchenRivals.Simulation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What "in demand" means, and how the city's ranking board is doing.
///
/// Both sections draw on state the game already owned. The trend is the one
/// <see cref="CityManagementAdapter.GetTrendForDay"/> returns, so the
/// multiplier shown here is the trend's own. The board is
/// <see cref="CloudRankings"/> mirroring the online ranking; this modal adds no
/// ranking of its own.
/// </summary>
public class CityTrendsModal : MonoBehaviour
{
	public const string ModalId = "city-trends";
	private const string PlayerColor = "#F97316";
	private const string MutedColor = "#94A3B8";

	[Header("Rig")]
	[SerializeField] private GameObject panel;
	[SerializeField] private TextMeshProUGUI trendNameText;
	[SerializeField] private TextMeshProUGUI trendTagText;
	[SerializeField] private TextMeshProUGUI trendBoostText;
	[SerializeField] private TextMeshProUGUI trendBodyText;
	[SerializeField] private TextMeshProUGUI playerRankText;
	[SerializeField] private TextMeshProUGUI standingsText;
	[SerializeField] private TextMeshProUGUI standingsScoreText;
	[SerializeField] private Button closeButton;

	[Header("Sources")]
	[SerializeField] private CityManager cityManager;
	[SerializeField] private CityManagementAdapter adapter;

	private bool open;
	private bool ownsModal;
	private RestaurantProfile profileInView;
	private bool subscribedToRankings;

	public bool IsOpen => open;

	private void Awake()
	{
		if (closeButton != null)
		{
			// RemoveAllListeners first, so a reused panel ends up with exactly one Close handler
			// instead of stacking duplicates.
			closeButton.onClick.RemoveAllListeners();
			closeButton.onClick.AddListener(Close);
		}

		if (panel != null)
		{
			// The panel starts hidden; only Open shows it, so IsOpen and the panel's visibility
			// begin in agreement.
			panel.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		// The subscription to the static Changed event outlives this object, so it is removed
		// here, or a destroyed modal would keep receiving calls.
		if (subscribedToRankings)
		{
			CloudRankings.Changed -= OnRankingsChanged;
			subscribedToRankings = false;
		}

		// If the modal is destroyed while open, the pause it took is released here, or the game
		// would stay paused under a modal that no longer exists.
		if (ownsModal)
		{
			GameplayModalPause.Close(ModalId);
			ownsModal = false;
		}
	}

	public void Toggle()
	{
		if (open)
		{
			Close();
		}
		else
		{
			Open();
		}
	}

	public void Open()
	{
		if (open)
		{
			return;
		}

		// Open leaves open false and the panel hidden on every early return, so a failed Open can
		// be retried later.
		if (cityManager == null)
		{
			Debug.LogError("[TRENDS] No CityManager is wired; the board has no save to read.", this);
			return;
		}

		// The profile is reloaded on every Open rather than cached, so the day and menu shown are
		// the ones on the save at this moment.
		RestaurantProfile profile = cityManager.ReloadProfile();
		if (profile == null)
		{
			Debug.LogError("[TRENDS] There is no profile to report on.", this);
			return;
		}

		if (adapter == null)
		{
			adapter = CityManagementAdapter.Instance;
		}

		profileInView = profile;
		// The flag stops a second subscription across repeated Open and Close cycles; Close leaves
		// the subscription in place and only OnDestroy removes it.
		if (!subscribedToRankings)
		{
			CloudRankings.Changed += OnRankingsChanged;
			subscribedToRankings = true;
		}

		FillTrend(profile);
		// The board is filled from whatever entries are already cached before the refresh starts;
		// OnRankingsChanged redraws it when fresh entries arrive.
		FillStandings(profile);

		// Asks the board for fresh entries.
		CloudRankings.RefreshAsync(false);

		if (panel != null)
		{
			panel.SetActive(true);
			panel.transform.SetAsLastSibling();
		}

		open = true;
		// Only the first modal to claim the pause owns it; Close and OnDestroy release it only
		// when ownsModal is true, so this modal never ends another modal's pause.
		ownsModal = GameplayModalPause.TryOpen(ModalId);
		if (!ownsModal)
		{
			Debug.LogWarning("[TRENDS] Another modal is already open; the board will not pause the game.", this);
		}
	}

	public void Close()
	{
		if (panel != null)
		{
			panel.SetActive(false);
		}

		open = false;

		if (ownsModal)
		{
			GameplayModalPause.Close(ModalId);
			ownsModal = false;
		}
	}

	private void OnRankingsChanged()
	{
		// Changes that arrive while the modal is closed are ignored; the next Open redraws the
		// board anyway.
		if (open && profileInView != null)
		{
			FillStandings(profileInView);
		}
	}

	// -----------------------------------------------------------------
	// Top section
	// -----------------------------------------------------------------

	/// <summary>
	/// Reads the trend off the save's own clock and shows its exact effect.
	///
	/// The boost line is computed from the multiplier, not hard-coded, so a
	/// retuned trend cannot quietly mislead this screen.
	/// </summary>
	private void FillTrend(RestaurantProfile profile)
	{
		CityTrend trend = adapter != null ? adapter.GetTrendForDay(profile.currentDay) : null;

		if (trend == null)
		{
			if (trendNameText != null)
			{
				trendNameText.text = "NO TREND TODAY";
			}
			if (trendTagText != null)
			{
				trendTagText.text = string.Empty;
			}
			if (trendBoostText != null)
			{
				trendBoostText.text = string.Empty;
			}
			if (trendBodyText != null)
			{
				trendBodyText.text = "The city has no trend on record for this day.";
			}
			return;
		}

		// A null tag becomes empty, so the later Length checks never run on null.
		string favoredTag = string.IsNullOrEmpty(trend.favoredTag) ? string.Empty : trend.favoredTag;
		// For example, a multiplier of 1.3 gives 30 and 1.25 gives 25; a multiplier of 1 or less
		// yields 0 or less, which the boost line shows as no bonus.
		int boostPercent = Mathf.RoundToInt((trend.demandMultiplier - 1f) * 100f);

		int matchingItems;
		int totalItems;
		CountMenuMatches(favoredTag, out matchingItems, out totalItems);

		if (trendNameText != null)
		{
			// With no display name the trend's id is shown instead; a null id here would throw.
			trendNameText.text = string.IsNullOrEmpty(trend.displayName)
				? trend.id.ToUpperInvariant()
				: trend.displayName.ToUpperInvariant();
		}
		if (trendTagText != null)
		{
			trendTagText.text = favoredTag.Length > 0
				? "FAVOURED TAG  <b>" + favoredTag.ToUpperInvariant() + "</b>"
				: "NO FAVOURED TAG";
		}
		if (trendBoostText != null)
		{
			trendBoostText.text = boostPercent > 0
				? "+" + boostPercent + "% DEMAND"
				: "NO DEMAND BONUS";
		}
		if (trendBodyText != null)
		{
			trendBodyText.text = BuildTrendBody(favoredTag, boostPercent, matchingItems, totalItems);
		}
	}

	/// <summary>
	/// How many of the restaurant's unlocked, usable dishes carry the favoured
	/// tag, and how many dishes it serves at all.
	///
	/// Matching is an exact tag match on the recipe. Locked or disabled dishes
	/// do not count - a dish the player cannot sell is not riding the trend.
	/// </summary>
	private void CountMenuMatches(string tag, out int riding, out int onMenu)
	{
		riding = 0;
		onMenu = 0;

		List<DeliveryManager.MenuEntryPresentation> entries = adapter != null ? adapter.GetMenuEntries() : null;
		if (entries == null)
		{
			return;
		}

		foreach (DeliveryManager.MenuEntryPresentation entry in entries)
		{
			// Null, locked and disabled entries count toward neither total.
			if (entry == null || !entry.unlocked || !entry.enabled)
			{
				continue;
			}

			onMenu++;

			// An empty tag never matches, so riding stays 0 while onMenu still counts every usable
			// dish.
			if (tag.Length > 0 && entry.recipe != null && entry.recipe.cuisineTags != null
				&& entry.recipe.cuisineTags.Contains(tag))
			{
				riding++;
			}
		}
	}

	/// <summary>
	/// Explains what the favoured tag pays on and what the menu is currently
	/// doing about it. The count is only offered when there is a tag to match
	/// and a menu to match it against.
	/// </summary>
	private static string BuildTrendBody(string tag, int boostPercent, int matchingItems, int totalItems)
	{
		// A tag-less trend returns here, before any boost or count text, whatever the multiplier
		// says.
		if (tag.Length == 0)
		{
			return "A trend with no favoured tag pays nothing extra: no dish can ride it.";
		}

		StringBuilder body = new StringBuilder();
		body.Append("While this trend holds, every dish on your menu tagged ")
			.Append(tag.ToUpperInvariant())
			.Append(boostPercent > 0 ? " sells at +" + boostPercent + "% demand." : " sells with no demand bonus.");

		if (totalItems == 0)
		{
			body.Append("\n\nNothing is on the menu yet, so there is nothing to ride it. Turn a few dishes on in the Menu panel.");
		}
		else if (matchingItems == 0)
		{
			body.Append("\n\nNone of your ")
				.Append(totalItems)
				.Append(" menu items carry the tag, so you are serving the neighbourhood what it is not asking for.");
		}
		else
		{
			body.Append("\n\n")
				.Append(matchingItems)
				.Append(" of your ")
				.Append(totalItems)
				.Append(matchingItems == 1 ? " menu item carries it." : " menu items carry it.");
		}

		return body.ToString();
	}

	// -----------------------------------------------------------------
	// City standings
	// -----------------------------------------------------------------

	/// <summary>
	/// Who is where. The player's own rank gets a line of its own above the
	/// board, and the player's row is highlighted within it.
	/// </summary>
	private void FillStandings(RestaurantProfile profile)
	{
		IReadOnlyList<CloudRankingEntry> entries = CloudRankings.Entries;
		// An empty board also ends here while a refresh is running, and the text then says a read
		// is under way instead of "no standings".
		if (entries == null || entries.Count == 0)
		{
			// Either nothing has ever been fetched, or the fetch came back empty.
			// Both render the same way.
			if (playerRankText != null)
			{
				playerRankText.text = CloudRankings.IsRefreshing
					? "READING THE NEIGHBOURHOOD..."
					: "NO STANDINGS RECORDED YET";
			}
			if (standingsText != null)
			{
				standingsText.text = string.Empty;
			}
			if (standingsScoreText != null)
			{
				standingsScoreText.text = string.Empty;
			}
			return;
		}

		int playerRank = 0;
		// Only the first entry flagged isPlayer is used; a rank of 0 or less is shown as not being
		// on the board.
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i] != null && entries[i].isPlayer)
			{
				playerRank = entries[i].rank;
				break;
			}
		}

		if (playerRankText != null)
		{
			playerRankText.text = playerRank > 0
				? "YOU ARE RANKED #" + playerRank + " OF " + entries.Count
				: "YOU ARE NOT ON THE BOARD YET";
		}

		StringBuilder rows = new StringBuilder();
		StringBuilder scores = new StringBuilder();

		for (int i = 0; i < entries.Count; i++)
		{
			CloudRankingEntry entry = entries[i];
			if (entry == null)
			{
				continue;
			}

			// Names fall back from display name to player id to "RIVAL", so a row never shows
			// blank.
			string name = entry.isPlayer
				? "YOU"
				: string.IsNullOrEmpty(entry.displayName) ? entry.playerId : entry.displayName;
			if (string.IsNullOrEmpty(name))
			{
				name = "RIVAL";
			}

			// The rank column is a <mspace> cell so the names start on one line
			// whether the rivals are ranked 1 or 10.
			rows.Append("<mspace=0.62em>").Append(entry.rank.ToString("00")).Append("</mspace>  ");
			rows.Append(entry.isPlayer ? "<color=" + PlayerColor + "><b>" + name.ToUpperInvariant() + "</b></color>" : name);
			rows.Append('\n');

			// Scores go into a separate text, one line per row, so both texts must skip the same
			// entries to keep lines paired.
			scores.Append("<color=").Append(entry.isPlayer ? PlayerColor : MutedColor).Append('>')
				.Append(entry.rankingScore.ToString("0.00"))
				.Append("</color>\n");
		}

		// TMP treats a trailing newline as a blank line, and the container takes
		// its height from the text - the box would otherwise end a blank row
		// below the last name.
		if (standingsText != null)
		{
			standingsText.text = rows.ToString().TrimEnd('\n');
		}
		if (standingsScoreText != null)
		{
			standingsScoreText.text = scores.ToString().TrimEnd('\n');
		}
	}
}

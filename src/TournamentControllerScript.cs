/*
 * Loads tournament settings from the GameSparks property "Tournaments", stores each tournament
 * group in UserManager keyed by its ShortCode, and builds one play button per entry-cost tier for
 * the first group. BuildTournaments must run first because it fills m_TournamentsData and
 * m_EntryCosts. SelectTournamentGroupByIndex reads those lists after asking the server for the
 * player's unfinished matches of that type. The first and last tiers go under the visible list
 * parent and become the high and low buttons, which ShowHighTournamentPanel and
 * ShowLowTournamentPanel switch between along with their tab graphics. InfoButtonPressed fills the
 * prize pool page from the current tournament stored in UserManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Holds the progress of one tournament match: its ID, type and bet, spins and time left, score,
/// win sum and bonus-game state. The constructor copies each argument into its field.
/// </summary>
public class CCurrentTournamentData
{
	public string m_ID;
	public string m_Type;
	public int m_Bet;

	public int m_SpinCount;
	public int m_TimeLeft;

	public int m_Score;
	public int m_WinSum;

	public bool m_IsBonusGameActive;
	public int m_BonusIconType;
	public int m_BonusSpinCount;

	public CCurrentTournamentData(string _ID, string _Type, int _Bet, int _SpinCount, int _TimeLeft, int _Score, int _WinSum, bool _IsBonusGameActive, int _BonusIconType, int _BonusSpinCount)
	{
		m_ID = _ID;
		m_Type = _Type;
		m_Bet = _Bet;
		m_SpinCount = _SpinCount;
		m_TimeLeft = _TimeLeft;
		m_Score = _Score;
		m_WinSum = _WinSum;
		m_IsBonusGameActive = _IsBonusGameActive;
		m_BonusIconType = _BonusIconType;
		m_BonusSpinCount = _BonusSpinCount;
	}
}

/// <summary>
/// Describes one tournament group as built by BuildTournaments from a TM_List entry and stored in
/// UserManager under m_Type.
/// </summary>
public class CTournamentData
{
	public string m_Type;
	public int m_PlayersCount;
	/// <summary>
	/// Share of the prize fund for each place, with first place at index 0. InfoButtonPressed and
	/// the history prize calculation multiply these shares by a sum of entry costs.
	/// </summary>
	public List<float> m_PrizePool;
	public string m_Name;
	public string m_Description;

	public CTournamentData(string _Type, int _PlayersCount, List<float> _PrizePool, string _Name, string _Description)
	{
		m_Type = _Type;
		m_PlayersCount = _PlayersCount;
		m_PrizePool = _PrizePool;
		m_Name = _Name;
		m_Description = _Description;
	}
}

public class TournamentControllerScript : MonoBehaviour
{
	[HideInInspector]
	public MenuControllerScript MenuController;

	public int TournamentButtonOffsetY = 80;
	/// <summary>
	/// Height of one prize pool row; it sets both each row's position and the scroll content
	/// height.
	/// </summary>
	public int PrizePoolPanelOffsetY = 80;

	/// <summary>
	/// Only the first and last entry-cost tiers are parented here; every other tier goes under
	/// TournamentListParent.
	/// </summary>
	public RectTransform TournamentVisibleListParent;
	public RectTransform TournamentListParent;

	public CTournamentButton TournamentPlayPlankBase;
	public CPrizePoolPanel PrizePoolPanelBase;

	public Text ToutnamentInfoText;
	public ScrollRect PrizePoolPage;

	public GameObject ButtonTournamentHighOn;
	public GameObject ButtonTournamentHighOff;

	public GameObject ButtonTournamentLowOn;
	public GameObject ButtonTournamentLowOff;

	/// <summary>
	/// Both lists come from the Tournaments property and stay null until its response arrives, so
	/// the tier loop relies on BuildTournaments having completed.
	/// </summary>
	List<GSData> m_EntryCosts;
	List<GSData> m_TournamentsData;

	/// <summary>
	/// Balance read when BuildTournaments starts and passed to every tournament button.
	/// </summary>
	int m_Credits;
	
	public void BuildTournaments(MenuControllerScript Delegate)
	{
		// The placeholder stays visible until the buttons are built, which does not happen if
		// either request fails or the first group is inactive.
		TornamentBackEmpty.gameObject.SetActive(true);
		MenuController = Delegate;

		// Old buttons and prize rows are removed before the request so a rebuild never shows two
		// sets.
		ClearTournamentContent();
		ClearPriceContent();

		m_Credits = ObscuredPrefs.GetInt("Credits");

		new GetPropertyRequest().SetPropertyShortCode("Tournaments").Send((GetPropertyResponse PropertyResponse) => 
		{
			if (PropertyResponse.HasErrors)
				return;

			GSData Shop = PropertyResponse.Property;

			UserManager.Instance.SetTournamentSpinCount(Shop.GetInt("TM_SpinCount").Value);
			UserManager.Instance.SetTournamentTime(Shop.GetInt("TM_Time").Value);
            UserManager.Instance.SetTournamentConnectTime(Shop.GetInt("TM_ConnectTime").Value);

			m_EntryCosts = Shop.GetGSDataList("TM_EntryCosts");
			m_TournamentsData = Shop.GetGSDataList("TM_List");

			// Clearing before adding keeps UserManager in step with the current TM_List.
			UserManager.Instance.ClearTournamentData();

			for (int i = 0; i < m_TournamentsData.Count; ++i)
			{
				GSData CurrentTournamentGroup = m_TournamentsData[i];

				bool IsActive = m_TournamentsData[i].GetBoolean("Active").Value;

				string Type = CurrentTournamentGroup.GetString("ShortCode");
				int PlayersCount = CurrentTournamentGroup.GetInt("PlayersCount").Value;

				string Name = CurrentTournamentGroup.GetString("Name");
				string Description = CurrentTournamentGroup.GetString("Description");

				CTournamentData NewData = new CTournamentData(
					Type,
					PlayersCount,
					CurrentTournamentGroup.GetFloatList("PrizePoolPercent"),
					Name, Description
					);

				UserManager.Instance.AddTournamentData(Type, NewData);
			}

            // The first group in TM_List is selected by default.
            SelectTournamentGroupByIndex(0);
		});
	}

	/// <summary>
	/// Shows the group at _Index, whose index must lie within m_TournamentsData. Its description
	/// goes to the info text, then the server's unfinished matches of this type are fetched. One
	/// button is built per entry-cost tier, resuming any match whose EntryCost equals the tier's
	/// Cost.
	/// </summary>
	void SelectTournamentGroupByIndex(int _Index)
	{
		UserManager.Instance.SetTournamentGroupID(_Index);

		GSData CurrentTournamentGroup = m_TournamentsData[_Index];

		bool IsActive = CurrentTournamentGroup.GetBoolean("Active").Value;

		// For an inactive group the group ID is still stored but no buttons are built.
		if (!IsActive)
		{
			return;
		}

		string Type = CurrentTournamentGroup.GetString("ShortCode");
		int PlayersCount = CurrentTournamentGroup.GetInt("PlayersCount").Value;

		string Name = CurrentTournamentGroup.GetString("Name");
		string Description = CurrentTournamentGroup.GetString("Description");

		ToutnamentInfoText.text = Description;

		new LogEventRequest().SetEventKey("USER_MATCH_GET_LOST_TIME").SetEventAttribute("Type", Type).Send((LogEventResponse LostTimeResponse) => 
		{
			if (LostTimeResponse.HasErrors)
				return;

            List<GSData> MatchesData = LostTimeResponse.ScriptData.GetGSDataList("MatchesLostTime");

			for (int i = 0; i < m_EntryCosts.Count; ++i)
			{
				GSData CurrentEntrySumGroup = m_EntryCosts[i];

                string ID = null;

                int EntryCost = CurrentEntrySumGroup.GetInt("Cost").Value;
				int Bet = CurrentEntrySumGroup.GetInt("Bet").Value;
				bool IsActive = CurrentEntrySumGroup.GetBoolean("Active").Value;
                
				// These defaults describe a fresh match: the full spin count from the settings, no
				// ID and no bonus game.
				int SpinCount = UserManager.Instance.GetTournamentSpinCount();
				float TimeLeft = 0.0f;

				int Score = 0;
				int WinSum = 0;

				bool IsBonusGameActive = false;
				int BonusIconType = -1;
				int BonusSpinCount = 0;

                foreach (GSData EntryGroup in MatchesData)
				{
                    // Matches are tied to tiers by entry cost alone, and the first match with that
                    // cost is used. Example: with tiers costing 100 and 500 and one server match
                    // with EntryCost 500, only the 500 button gets its ID, spins, time, score and
                    // bonus state.
                    if (EntryGroup.GetInt("EntryCost").Value == EntryCost)
					{
                        ID = EntryGroup.GetString("ID");

                        SpinCount = EntryGroup.GetInt("SpinCount").Value;
                        TimeLeft = EntryGroup.GetInt("TimeLeft").Value;

                        Score = EntryGroup.GetInt("Score").Value;
                        WinSum = EntryGroup.GetInt("WinSum").Value;

                        IsBonusGameActive = EntryGroup.GetInt("IsBonusGameActive").Value == 1;
                        BonusIconType = EntryGroup.GetInt("BonusIconType").Value;
                        BonusSpinCount = EntryGroup.GetInt("BonusSpinCount").Value;

						break;
                    }
				}

				RectTransform Content = TournamentListParent;

				// Example: with four tiers, indices 0 and 3 go to the visible parent and indices 1
				// and 2 go to TournamentListParent.
				if (i == 0 || i == m_EntryCosts.Count - 1)
					Content = TournamentVisibleListParent;

				CTournamentButton NewEntry = Instantiate(TournamentPlayPlankBase);
				// The prize argument is the fund of a full room, EntryCost * PlayersCount; for
				// example, cost 100 with 10 players gives 1000.
				NewEntry.Init(
					this,
                    ID,
					Type,
					Bet,
					IsActive,
					SpinCount,
					TimeLeft,
					Score,
					WinSum,
					IsBonusGameActive,
					BonusIconType,
					BonusSpinCount,
					EntryCost,
					m_Credits,
					Name,
					Description,
					EntryCost * PlayersCount,
					0,
					Content
				);

				// The first tier becomes the high button and the last becomes the low button; with
				// a single tier, both fields hold the same button.
				if (i == 0)
					HighButton = NewEntry;

				if (i == m_EntryCosts.Count - 1)
					LowButton = NewEntry;
			}

			TornamentBackEmpty.SetActive(false);

			// Credits are read again here, so the panel choice reflects the balance when the
			// response arrives; a balance of 1,000,000 or more opens the high panel.
			int Credits = ObscuredPrefs.GetInt("Credits");

			if (Credits >= 1000000)
			{
				ShowHighTournamentPanel(false);
			}
			else
			{
				ShowLowTournamentPanel(false);
			}

		});
	}

	/// <summary>
	/// Rebuilds the prize list for the tournament type and entry cost currently stored in
	/// UserManager, with one row per prize place.
	/// </summary>
	public void InfoButtonPressed()
	{
		ClearPriceContent();

		string Type = UserManager.Instance.GetCurrentTournamentType();
		CTournamentData TournamentData = UserManager.Instance.GetTournamentData(Type);
		int CurrentTournamentCost = UserManager.Instance.GetCurrentTournamentEntryCost();
		float TournamentTime = UserManager.Instance.GetTournamentTime();

		string Minutes = Mathf.Floor(TournamentTime / 60).ToString("00");
		string Seconds = Mathf.Floor(TournamentTime % 60).ToString("00");

		int PlayersPool = TournamentData.m_PlayersCount;
		List<float> PrizePool = TournamentData.m_PrizePool;

		PrizePoolPage.content.sizeDelta = new Vector2(PrizePoolPage.content.sizeDelta.x, PrizePool.Count * PrizePoolPanelOffsetY);

		for (int i = 0; i < PrizePool.Count; ++i)
		{
			CPrizePoolPanel NewPanel = Instantiate(PrizePoolPanelBase);
			// Rows are numbered from 1 and each prize is rounded up. Example: 3 players, cost 50
			// and share 0.35 give ceil(52.5) = 53. Each row sits at PrizePoolPanelOffsetY * i.
			NewPanel.Init(i + 1, Mathf.CeilToInt(PlayersPool * CurrentTournamentCost * PrizePool[i]), PrizePoolPanelOffsetY * i, PrizePoolPage.content);
		}
	}

	/// <summary>
	/// Children are destroyed from the last index down. Destroy is deferred to the end of the
	/// frame, so the child count and indices stay valid during the loop.
	/// </summary>
	void ClearTournamentContent()
	{
		int count = TournamentListParent.transform.childCount;
		for(int i = count - 1; i >= 0; --i)
		{
			DestroyObject(TournamentListParent.transform.GetChild(i).gameObject);
		}

		count = TournamentVisibleListParent.transform.childCount;
		for(int i = count - 1; i >= 0; --i)
		{
			DestroyObject(TournamentVisibleListParent.transform.GetChild(i).gameObject);
		}
	}

	void ClearPriceContent()
	{
		int count = PrizePoolPage.content.transform.childCount;
		for(int i = count - 1; i >= 0; --i)
		{
			DestroyObject(PrizePoolPage.content.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Placeholder shown while tournaments load.
	/// </summary>
	public GameObject TornamentBackEmpty;

	/// <summary>
	/// Shows only the high tier button and sets the tab graphics to high. It needs HighButton and
	/// LowButton from SelectTournamentGroupByIndex. PlaySound is false when the code picks the
	/// panel itself.
	/// </summary>
	public void ShowHighTournamentPanel(bool PlaySound = true)
	{
		LowButton.gameObject.SetActive(false);
		HighButton.gameObject.SetActive(true);

		ButtonTournamentHighOn.SetActive(true);
		ButtonTournamentHighOff.SetActive(false);
		
		ButtonTournamentLowOn.SetActive(false);
		ButtonTournamentLowOff.SetActive(true);

		if (PlaySound)
			MenuController.PlaySoundButtonClick();
	}

	/// <summary>
	/// Set when tier buttons are built; null before the first successful build.
	/// </summary>
	CTournamentButton LowButton;
	CTournamentButton HighButton;

	/// <summary>
	/// Mirror of ShowHighTournamentPanel for the low tier button.
	/// </summary>
	public void ShowLowTournamentPanel(bool PlaySound = true)
	{
		LowButton.gameObject.SetActive(true);
		HighButton.gameObject.SetActive(false);

		ButtonTournamentHighOn.SetActive(false);
		ButtonTournamentHighOff.SetActive(true);
		
		ButtonTournamentLowOn.SetActive(true);
		ButtonTournamentLowOff.SetActive(false);

		if (PlaySound)
			MenuController.PlaySoundButtonClick();
	}
}

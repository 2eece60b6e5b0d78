/*
 * Builds the player's tournament history list from the server's match records. UpdateHistory
 * fetches all matches and settles each one. Paid matches are listed as they are, unfinished ones
 * are left out, and matches still inside the connect time are listed with a countdown. For other
 * finished matches, the standings are fetched and the player's place and prize are computed. Each
 * match calls OnTreatedMatchesRequest once, and the shared counter makes the list redraw only
 * after the last one. TakePrize reports a prize to the server and credits it on success.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System.Linq;
using Facebook.Unity;
using GameSparks.Core;
using CodeStage.AntiCheat.ObscuredTypes;

public class TournamentHistoryControllerScript : MonoBehaviour
{
	[HideInInspector]
	public MenuControllerScript MenuController;

	public int HistoryPanelOffsetY = 80;

	public CTournamentHistoryPanel HistoryPanelBase;
	public ScrollRect HistoryPage;

	/// <summary>
	/// Converts the second-based settings to the millisecond times the server sends.
	/// </summary>
	int MsecInSec = 1000;
	/// <summary>
	/// Number of matches still to be settled; every branch of UpdateHistory decrements it once per
	/// match through OnTreatedMatchesRequest.
	/// </summary>
	int m_NoTreatedMatchesRequestCount;

	List<CHistoryData> m_MatchesData = new List<CHistoryData>();

	public void TournamentHistoryControllerInit(MenuControllerScript Delegate)
	{
		MenuController = Delegate;

		UpdateHistory();
	}

	public void UpdateHistory()
    {
		// Without a Facebook login, nothing is requested and the current list stays as it is.
		if (!UserManager.Instance.IsFBLoggedIn())
			return;

        new LogEventRequest().SetEventKey("USER_MATCH_GET_DATA").Send((LogEventResponse response) =>
        {
            if (response.HasErrors)
                return;

            m_MatchesData.Clear();

			GSData ResponseData = response.ScriptData;

			if (!ResponseData.ContainsKey("Matches") || !ResponseData.ContainsKey("SrvTime"))
				return;

			int TournamentTime = UserManager.Instance.GetTournamentTime() * MsecInSec;
			int ConnectTime = UserManager.Instance.GetTournamentConnectTime() * MsecInSec;

			long SrvTime =  ResponseData.GetLong("SrvTime").Value;
			List<GSData> Matches = ResponseData.GetGSDataList("Matches");

			// The counter starts at the number of matches, so the list is drawn only when all of
			// them have reported, including those waiting on GET_MATCH_DATA.
			m_NoTreatedMatchesRequestCount = Matches.Count;
			// Nothing to wait for: the list is rebuilt empty at once.
			if (Matches.Count == 0)
				OnTreatedMatchesRequest();

			for (int i = 0; i < Matches.Count; ++i)
			{
				GSData EntryData = Matches[i];

    			string ID = EntryData.GetString("ID");
				string Type = EntryData.GetString("Type");
				string Date = EntryData.GetString("Date");

				long StartTime = EntryData.GetLong("StartTime").Value;

				int EntryCost = EntryData.GetInt("EntryCost").Value;

				int Place = EntryData.GetInt("Place").Value;
				int Prize = EntryData.GetInt("Prize").Value;

				bool IsComplete = EntryData.GetInt("IsComplete").Value == 1;
				bool IsPrizeGot = EntryData.GetInt("IsPrizeGot").Value == 1;


				if (IsPrizeGot)
				{
					m_MatchesData.Add(new CHistoryData(ID, Type, Date, StartTime, EntryCost, Place, Prize, 0, false));
					OnTreatedMatchesRequest();
				}
				else
				{
					// Example: a tournament time of 300 s and a connect time of 60 s give
					// TotalMsecs 360000; with 330000 ms elapsed, PendingSecs = ceil(30000 / 1000)
					// = 30.
					long ElapsedMsecs = SrvTime - StartTime;
					long TotalMsecs = TournamentTime + ConnectTime;
					int PendingSecs = Mathf.CeilToInt((float)(TotalMsecs - ElapsedMsecs) / MsecInSec);

					if (!IsComplete)
					{
						// A match the server has not marked complete counts as complete once its
						// tournament time has passed, and the server is told without waiting for a
						// reply.
						IsComplete = ElapsedMsecs > TournamentTime;

						if (IsComplete)
						{
							new LogEventRequest().SetEventKey("USER_MATCH_COMPLETE").SetEventAttribute("ID", ID).Send((LogEventResponse SetMatchResponse) => {});
						}
					}

					if (IsComplete)
					{
						// During the connect time after play ends, the result is shown with a
						// countdown and no take button; the final standings are fetched only after
						// that time.
						if (ElapsedMsecs < TotalMsecs)
						{
							m_MatchesData.Add(new CHistoryData(ID, Type, Date, StartTime, EntryCost, Place, Prize, PendingSecs, false));
							OnTreatedMatchesRequest();
						}
						else
						{
							new LogEventRequest().SetEventKey("GET_MATCH_DATA").SetEventAttribute("MatchID", ID).Send((LogEventResponse MatchResponse) =>
							{
								if (MatchResponse.HasErrors)
								{
									// The list is still built, without this match.
									OnTreatedMatchesRequest();
									return;
								}

								int PlayerPlace = 0;
								int PlayerPrize = 0;

                                List<GSData> Players = MatchResponse.ScriptData.GetGSDataList("Players");

                                // A room with no other players records place 1 and returns the
                                // entry cost as the prize.
                                if (Players.Count == 0)
								{
									PlayerPlace = 1;
									PlayerPrize = EntryCost;
								}
								else
								{
									List<CParticipantData> ParticipantsData = new List<CParticipantData>();

									foreach (GSData SingleResult in Players)
									{
										ParticipantsData.Add(new CParticipantData(SingleResult.GetString("PlayerName").ToString(), SingleResult.GetString("PlayerFBID").ToString(), SingleResult.GetInt("PlayerScore").Value));
									}

									//Sorting
									ParticipantsData = ParticipantsData.OrderByDescending(x => x.m_Score).ToList();

									// OrderByDescending is stable, so players with equal scores
									// keep the server's order and the earlier one gets the better
									// place.
									int PlayerIndex = ParticipantsData.FindIndex(x => x.m_FBId == UserManager.Instance.GetFBId());
									if (PlayerIndex < 0)
									{
										PlayerIndex = 0;
									}

									PlayerPlace = PlayerIndex + 1;

                                    CTournamentData TournamentData = UserManager.Instance.GetTournamentData(Type);

									List<float> PrizePool = TournamentData.m_PrizePool;

									int PrizeCount = PrizePool.Count;
									int NoPlayersInRoom = ParticipantsData.Count;

									// Places beyond the length of the prize list win nothing.
									if (PlayerPlace > PrizeCount)
									{
										PlayerPrize = 0;
									}
									else
									{
										int EntriesSum = NoPlayersInRoom * EntryCost;

										float CurrentPlayerPrize = PrizePool[PlayerIndex];

										if (NoPlayersInRoom >= PrizeCount)
											PlayerPrize = Mathf.CeilToInt(CurrentPlayerPrize * EntriesSum);
										else
										{
											// When fewer players joined than there are prize
											// places, the shares of the unfilled places are split
											// evenly among all players. Example: shares 0.5, 0.3
											// and 0.2 with two players and cost 100 give a fund of
											// 200 and an extra 0.2 / 2 = 0.1, so first place gets
											// ceil(0.6 * 200) = 120.
											float AddedPrize = 0.0f;

											for (int i = NoPlayersInRoom; i < PrizeCount; ++i)
											{
												AddedPrize += PrizePool[i];
											}

											AddedPrize = AddedPrize / NoPlayersInRoom;

											PlayerPrize = Mathf.CeilToInt((CurrentPlayerPrize + AddedPrize) * EntriesSum);
										}
									
									}
								}

								// A zero prize is reported to the server at once, which stores the
								// place without adding credits; a positive prize is listed with
								// its take flag set instead.
								if (PlayerPrize <= 0)
								{
									TakePrize(ID, PlayerPrize, PlayerPlace);
								}

								m_MatchesData.Add(new CHistoryData(ID, Type, Date, StartTime, EntryCost, PlayerPlace, PlayerPrize, 0, PlayerPrize > 0));
								OnTreatedMatchesRequest();
							});
						}
					}
					else
					{
						OnTreatedMatchesRequest();
					}
				}
			}
        });
    }

	/// <summary>
	/// Sends the prize, place and match ID to the server. Credits are added and the lobby
	/// notification is refreshed only after a successful reply, and only for a positive prize.
	/// </summary>
	public void TakePrize(string _ID, int _PlayerPrize, int _PlayerPlace)
	{
		new LogEventRequest().SetEventKey("USER_MATCH_GIVE_PRIZE").SetEventAttribute("Prize", _PlayerPrize).SetEventAttribute("Place", _PlayerPlace).SetEventAttribute("ID", _ID).Send((LogEventResponse SetMatchResponse) => {
			if (SetMatchResponse.HasErrors)
				return;

			if (_PlayerPrize <= 0)
				return;

			MenuController.AddCredits(_PlayerPrize, true, true);
			MenuController.LobbyController.UpdateNotification();
		});
	}

	/// <summary>
	/// Redraws the list once the counter reaches zero or below. Old panels are destroyed, matches
	/// are sorted newest first by start time, and each panel is placed at i * HistoryPanelOffsetY.
	/// Panel names come from UserManager's tournament data, so that data must be loaded for every
	/// listed type.
	/// </summary>
	void OnTreatedMatchesRequest()
	{
		m_NoTreatedMatchesRequestCount--;

		if (m_NoTreatedMatchesRequestCount > 0)
			return;

		foreach (Transform child in HistoryPage.content)
		{
			if (child == null) continue;
			
			GameObject.Destroy(child.gameObject);
		}

		m_MatchesData = m_MatchesData.OrderByDescending(x => x.m_StartTime).ToList();

		int PanelsCount = m_MatchesData.Count;

		HistoryPage.content.sizeDelta = new Vector2(HistoryPage.content.sizeDelta.x, PanelsCount * HistoryPanelOffsetY);

		for (int i = 0; i < PanelsCount; ++i)
		{
			CHistoryData EntryData = m_MatchesData[i];

			CTournamentHistoryPanel NewPanel = Instantiate(HistoryPanelBase);
			NewPanel.Init(UserManager.Instance.GetTournamentData(EntryData.m_Type).m_Name, EntryData.m_PendingTime, EntryData.m_Date, EntryData.m_Place, EntryData.m_Prize, i * HistoryPanelOffsetY, EntryData.m_ShowTakeButton, EntryData.m_ID, HistoryPage.content, this);
		}
	}
}

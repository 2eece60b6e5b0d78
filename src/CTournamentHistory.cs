/*
 * Shows the player's tournament history and settles finished matches. UpdateHistory fetches the
 * match list and server time, then classifies each match by how long ago it started against the
 * tournament and connection windows. For matches past both windows it fetches the final scores to
 * work out place and prize. Each match reports completion through OnTreatedMatchesRequest, which
 * counts down outstanding replies and rebuilds the scrolling panel list once the last one arrives.
 * Prizes are paid through TakePrize, at once for zero prizes or from a panel's take button, and
 * credits count up on screen in steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using GameSparks;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Events;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using GameSparks.Domain;
using GameSparks.Api.Responses;
using GameSparksPrivate;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using TMPro;

/// <summary>
/// One history row as a panel shows it; a pending time above zero makes the panel count down and
/// reload the history when it ends.
/// </summary>
public class CHistoryData
{
    public string m_ID;
    public string m_Type;
    public string m_Date;
    public long m_StartTime;
    public int m_EntryCost;
    public int m_Place;
    public int m_Prize;
    public bool m_IsComplete;
    public bool m_IsPrizeGot;
    public int m_PendingTime;
    public bool m_ShowTakeButton;

    public CHistoryData(
        string _ID,
        string _Type,
        string _Date,
        long _StartTime,
        int _EntryCost,
        int _Place,
        int _Prize,
        int _PendingTime,
        bool _ShowTakeButton)
    {
        m_ID = _ID;
        m_Type = _Type;
        m_Date = _Date;
        m_StartTime = _StartTime;
        m_EntryCost = _EntryCost;
        m_Place = _Place;
        m_Prize = _Prize;
        m_PendingTime = _PendingTime;
        m_ShowTakeButton = _ShowTakeButton;
    }
}

public class CTournamentHistory : MonoBehaviour
{
    public Image UserAvatarImage;
    public Text UserNameText;
    public Text UserNameTextBg;
    public TextMeshProUGUI UserCreditsText;

    public CTournamentHistoryPanel HistoryPanelBase;

    public int HistoryPanelOffsetY = 80;
    public ScrollRect HistoryPage;
    public float ExitTimeout = 1f;
    public float GainCreditsTime = 0.05f;
    public float CreditsDeltaFactor = 10f;

    public AudioClip BackClose;
    public AudioClip Take;
    private AudioSource m_Audio;


    /// <summary>
    /// Rows collected during one UpdateHistory pass; cleared when a successful reply arrives and
    /// sorted newest first before display.
    /// </summary>
    private List<CHistoryData> m_MatchesData = new List<CHistoryData>();
    private int m_EntryCost;
    /// <summary>
    /// Replies still outstanding in the current pass. It is set to the match count and decremented
    /// once per match, so the list is drawn exactly when the last match is settled.
    /// </summary>
    private int m_NoTreatedMatchesRequestCount;
    private int m_Credits;

    /// <summary>
    /// Converts the seconds from UserManager into the milliseconds used by server times.
    /// </summary>
    private int MsecInSec = 1000;

    /// <summary>
    /// Loads the saved credit balance for display and starts the first history fetch.
    /// </summary>
    void Start()
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();
        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();

        m_Credits = ObscuredPrefs.GetInt("Credits");
        SetCreditsText(m_Credits);

        UpdateHistory();
        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Sprite Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 210);

    }

    public void OnExitButtonCkick()
    {
        m_Audio.PlayOneShot(BackClose);
        // The scene loads only after ExitTimeout seconds, while the close sound plays.
        StartCoroutine(DelayAction(ExitTimeout, () => { SceneManager.LoadScene("TournamentsMenu"); }));
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    /// <summary>
    /// Does nothing without a Facebook login. A reply with errors, or without Matches or SrvTime,
    /// leaves the current panels as they are.
    /// </summary>
    public void UpdateHistory()
    {
        if (!UserManager.Instance.IsFBLoggedIn())
        {
            return;
        }

        new LogEventRequest()
            .SetEventKey("USER_MATCH_GET_DATA")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    return;
                }
                m_MatchesData.Clear();
                GSData scriptData = response.ScriptData;
                if (!scriptData.ContainsKey("Matches") || !scriptData.ContainsKey("SrvTime"))
                {
                    return;
                }
                // Windows in milliseconds, e.g. a 300 s tournament and 60 s connection time give
                // 300000 and a 360000 ms deadline.
                int TournamentTime = UserManager.Instance.GetTournamentTime() * MsecInSec;
                int ConnectionTime = UserManager.Instance.GetTournamentConnectTime() * MsecInSec;
                long SrvTime = scriptData.GetLong("SrvTime").Value;
                List<GSData> Matches = scriptData.GetGSDataList("Matches");
                m_NoTreatedMatchesRequestCount = Matches.Count;
                if (Matches.Count == 0)
                {
                    // Nothing to wait for: the list is rebuilt empty at once.
                    OnTreatedMatchesRequest();
                }
                for (int i = 0; i < Matches.Count; i++)
                {
                    GSData matchData = Matches[i];
                    string ID = matchData.GetString("ID");
                    string Type = matchData.GetString("Type");
                    string Date = matchData.GetString("Date");
                    long StartTime = matchData.GetLong("StartTime").Value;
                    int EntryCost = matchData.GetInt("EntryCost").Value;
                    int Place = matchData.GetInt("Place").Value;
                    int Prize = matchData.GetInt("Prize").Value;
                    bool IsComplete = matchData.GetInt("IsComplete").Value == 1;
                    bool IsPrizeGot = matchData.GetInt("IsPrizeGot").Value == 1;
                    // Paid matches need no further work and show neither a countdown nor a take
                    // button.
                    if (IsPrizeGot)
                    {
                        m_MatchesData.Add(new CHistoryData(ID, Type, Date, StartTime, EntryCost, Place, Prize, 0, false));
                        OnTreatedMatchesRequest();
                        continue;
                    }

                    // Age of the match on the server clock. E.g. with the windows above, an age of
                    // 320000 ms is past the tournament but before the deadline, giving a
                    // PendingTime of ceil(40000 / 1000) = 40 s.
                    long TimeStamp = SrvTime - StartTime;
                    long Deadline = TournamentTime + ConnectionTime;
                    int PendingTime = Mathf.CeilToInt((float)(Deadline - TimeStamp) / MsecInSec);
                    // A match the server still lists as running is marked complete here once its
                    // age exceeds the tournament window.
                    if (!IsComplete)
                    {
                        IsComplete = TimeStamp > TournamentTime;
                        if (IsComplete)
                        {
                            new LogEventRequest()
                                .SetEventKey("USER_MATCH_COMPLETE")
                                .SetEventAttribute("ID", ID)
                                .Send((SetMatchResponse) => { });
                        }
                    }
                    if (IsComplete)
                    {
                        if (TimeStamp < Deadline)
                        {
                            // Pending time does not come up
                            m_MatchesData.Add(new CHistoryData(ID, Type, Date, StartTime, EntryCost, Place, Prize, PendingTime, false));
                            OnTreatedMatchesRequest();
                            continue;
                        }
                        // Prize not taken, pending time finished
                        new LogEventRequest()
                           .SetEventKey("GET_MATCH_DATA")
                           .SetEventAttribute("MatchID", ID)
                           .Send((MatchResponse) =>
                           {
                               if (MatchResponse.HasErrors)
                               {
                                   // The list is still built, without this match.
                                   OnTreatedMatchesRequest();
                                   return;
                               }

                               int PlayerPlace = 0;
                               int PlayerPrize = 0;

                               List<GSData> PlayersData = MatchResponse.ScriptData.GetGSDataList("Players");
                               if (PlayersData.Count == 0)
                               {
                                   // Game does not played, user gets pledged credits
                                   PlayerPlace = 1;
                                   PlayerPrize = EntryCost;

                               } else
                               {
                                   List<CParticipantData> ParticipantsData = new List<CParticipantData>();
                                   foreach (GSData PlayerData in PlayersData)
                                   {
                                       ParticipantsData.Add(new CParticipantData(
                                           PlayerData.GetString("PlayerName").ToString(),
                                           PlayerData.GetString("PlayerFBID").ToString(),
                                           PlayerData.GetInt("PlayerScore").Value
                                       ));
                                   }
                                   // Scores are ranked high to low and the player's place is their
                                   // index plus one.
                                   ParticipantsData = ParticipantsData.OrderByDescending(x => x.m_Score).ToList();
                                   int MainUserIndex = ParticipantsData.FindIndex(x => x.m_FBId == UserManager.Instance.GetFBId());
                                   if (MainUserIndex < 0)
                                   {
                                       // Match server error
                                       MainUserIndex = 0;
                                   }
                                   PlayerPlace = MainUserIndex + 1;
                                   // Each prize pool entry is the share of the total stake
                                   // (participants × entry cost) paid to that place; places past
                                   // the pool get nothing.
                                   CTournamentData TournamentData = UserManager.Instance.GetTournamentData(Type);
                                   List<float> PrizePool = TournamentData.m_PrizePool;
                                   int TotalPrizeCount = PrizePool.Count;
                                   int TotalParticipantsCount = ParticipantsData.Count;
                                   if (PlayerPlace > TotalPrizeCount)
                                   {
                                       PlayerPrize = 0;
                                   } else
                                   {
                                       int TotalRate = TotalParticipantsCount * EntryCost;
                                       float PlayerRate = PrizePool[MainUserIndex];
                                       // With at least as many players as pool entries, each place
                                       // gets its own share; otherwise the shares of empty places
                                       // are split evenly among the players. E.g. pool
                                       // 0.5/0.25/0.25, 2 players, entry 100: stake 200, leftover
                                       // 0.25 / 2 = 0.125, so first gets ceil(0.625 × 200) = 125
                                       // and second ceil(0.375 × 200) = 75.
                                       if (TotalParticipantsCount >= TotalPrizeCount)
                                       {
                                           PlayerPrize = Mathf.CeilToInt(PlayerRate * TotalRate);
                                       }
                                       else
                                       {
                                           float ExceedanceRate = 0f;
                                           for (int prizeIt = TotalParticipantsCount; prizeIt < TotalPrizeCount; prizeIt++)
                                           {
                                               ExceedanceRate += PrizePool[prizeIt];
                                           }
                                           ExceedanceRate /= TotalParticipantsCount;
                                           PlayerPrize = Mathf.CeilToInt((PlayerRate + ExceedanceRate) * TotalRate);
                                       }
                                   }
                               }

                               // A prize of zero is settled at once, recording the place without a
                               // button; positive prizes wait for the take button.
                               if (PlayerPrize <= 0)
                               {
                                   TakePrize(ID, PlayerPrize, PlayerPlace);
                               }
                               m_MatchesData.Add(new CHistoryData(
                                   ID,
                                   Type,
                                   Date,
                                   StartTime,
                                   EntryCost,
                                   PlayerPlace,
                                   PlayerPrize,
                                   0,
                                   PlayerPrize > 0)
                                   );
                               OnTreatedMatchesRequest();


                           });
                        continue;
                    }
                    // Game does not complited, pending time does not come up
                    OnTreatedMatchesRequest(); 
                    continue;
                }
            });
    }

    /// <summary>
    /// Records prize and place for the match on the server. Only a successful reply with a positive
    /// prize adds credits and plays the take sound, which keeps AddCredits from getting a zero
    /// prize.
    /// </summary>
    public void TakePrize(string _ID, int _PlayerPrize, int _PlayerPlace)
    {
        new LogEventRequest()
           .SetEventKey("USER_MATCH_GIVE_PRIZE")
           .SetEventAttribute("Prize", _PlayerPrize)
           .SetEventAttribute("Place", _PlayerPlace)
           .SetEventAttribute("ID", _ID)
           .Send((SetMatchResponse) =>
           {
               if (SetMatchResponse.HasErrors)
               {
                   return;
               }
               if (_PlayerPrize <= 0)
               {
                   return;
               }
               AddCredits(_PlayerPrize);
               m_Audio.PlayOneShot(Take);
           });
    }

    /// <summary>
    /// Called once per match of a pass. Until the counter reaches zero it only counts; the final
    /// call replaces every panel with freshly built ones, newest start time first, stacked
    /// HistoryPanelOffsetY apart with the content height sized to fit.
    /// </summary>
    private void OnTreatedMatchesRequest()
    {
        m_NoTreatedMatchesRequestCount--;
        // Wait for the last response
        if (m_NoTreatedMatchesRequestCount > 0)
        {
            return;
        }

        foreach (Transform child in HistoryPage.content)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        m_MatchesData = m_MatchesData.OrderByDescending(x => x.m_StartTime).ToList();
        HistoryPage.content.sizeDelta = new Vector2(HistoryPage.content.sizeDelta.x, m_MatchesData.Count * HistoryPanelOffsetY);
        for (int i = 0; i < m_MatchesData.Count; i++)
        {
            CHistoryData matchData = m_MatchesData[i];
            var _HistoryPanelObj = Instantiate(HistoryPanelBase);
            // Panels get this screen as owner and no menu, so their countdown and take button call
            // back into this class.
            _HistoryPanelObj.Init(UserManager.Instance.GetTournamentData(matchData.m_Type).m_Name, matchData.m_PendingTime, matchData.m_Date, matchData.m_Place, matchData.m_Prize, i * HistoryPanelOffsetY, matchData.m_ShowTakeButton, matchData.m_ID, HistoryPage.content, null, this);
        }
    }

    /// <summary>
    /// The balance is saved at once; the on-screen count-up starts from the old value in steps of a
    /// tenth of the gain, rounded up.
    /// </summary>
    private void AddCredits(int _Credits)
    {
        int PrevCredits = m_Credits;
        m_Credits += _Credits;
        int Delta = Mathf.CeilToInt(_Credits / CreditsDeltaFactor);
        ShowGainCreditsText(PrevCredits, Delta);
        UserManager.Instance.SaveUserStates(m_Credits);
    }

    public void SetCreditsText(int _Credits)
    {
        UserCreditsText.text = _Credits.ToString();
    }

    /// <summary>
    /// Shows the running value and schedules the next step every GainCreditsTime seconds until it
    /// would pass the balance, then shows the balance. E.g. 1000 + 125: step 13, showing 1000,
    /// 1013, … 1117, then 1125.
    /// </summary>
    private void ShowGainCreditsText(int _IncreaseCredits, int _CreditsDelta)
    {
        if (_IncreaseCredits > m_Credits)
        {
            SetCreditsText(m_Credits);
            return;
        }
        SetCreditsText(_IncreaseCredits);
        StartCoroutine(DelayAction(GainCreditsTime, () => { ShowGainCreditsText(_IncreaseCredits + _CreditsDelta, _CreditsDelta); }));
    }
}

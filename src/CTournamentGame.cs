/*
 * Runs one player's timed, spin-limited slot tournament round: it counts down time and spins,
 * keeps the score, and shows a ranked leaderboard. Init must run before StartGame. StartGame
 * either resumes a saved match or opens a solo placeholder match, then asks the server to
 * matchmake until a reply reports a match. When a MatchFoundMessage arrives, the player is moved
 * from the placeholder to the real match. Score gains, spins and a periodic timer push the score
 * to the server and redraw the participant rows from the reply, while placeholder matches show
 * only the local player. The slot machine calls AddScore, Spin and GameOver, and is told when time
 * runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using TMPro;
using UnityEngine.SceneManagement;
using GameSparks;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Events;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparksPrivate;

public class CTournamentGame : MonoBehaviour
{
    public TextMeshProUGUI ScoreText;
    public TextMeshProUGUI TimeLeftText;
    public TextMeshProUGUI SpinLeftText;
    public TextMeshProUGUI WinText;

    public GameObject ParticipiantsUI;
    public GameObject BottomUI;
    public List<CTournamentParticipantUI> ParticipantsUI;
    /// <summary>
    /// Participants of the current match, re-sorted by score before each redraw and replaced
    /// wholesale on every successful server reply.
    /// </summary>
    private List<CParticipantData> m_ParticipantsData;

    public int SpinCount = 10;
    public int DurationTime = 300;
    /// <summary>
    /// Seconds between periodic score pushes in Update; the timer also restarts whenever
    /// UpdateMatchData runs for another reason.
    /// </summary>
    public int UpdateMatchTime = 60;
    /// <summary>
    /// Seconds to wait before asking the server to matchmake again after a CREATE_MATCH reply with
    /// errors or no match found.
    /// </summary>
    private int CreateMatchPeriod = 60;

    private CSlotMachineBase m_SlotMachine;
    private int m_EntryCost = 100;
    private int m_Score;
    private bool m_IsActive = false;
    private string m_MatchID = null;
    /// <summary>
    /// Prefix marking a solo placeholder match ID created locally before any opponent is found; IDs
    /// containing it are never sent with SET_MATCH_DATA.
    /// </summary>
    private string SingleMatchKey = "Single_";
    private int m_SpinLeft;
    private float m_TimeLeft;

    /// <summary>
    /// Seconds since the last UpdateMatchData call, counted only while the round runs and no bonus
    /// game is active.
    /// </summary>
    private float m_UpdateDataTime = 0f;
    private string m_TournamentType;

    /// <summary>
    /// Must run before StartGame and Update: it sets the slot machine they call and the list
    /// UpdateMatchData fills, and reads the entry cost and tournament type used in the server
    /// requests.
    /// </summary>
    public void Init(CSlotMachineBase _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_ParticipantsData = new List<CParticipantData>();
        m_EntryCost = UserManager.Instance.GetCurrentTournamentEntryCost();
        m_TournamentType = UserManager.Instance.GetCurrentTournamentType();
    }

    /// <summary>
    /// Stores the round's resume state on the server under the current match ID; the bonus flag is
    /// sent as 1 or -1 and the reply is ignored.
    /// </summary>
    public void SavePlayerStates(int _WinSum, bool _IsBonusGameActive, int _BonusIconType, int _BonusSpinCount)
    {
        new LogEventRequest()
            .SetEventKey("USER_MATCH_SET_DATA")
            .SetEventAttribute("SpinCount", m_SpinLeft)
            .SetEventAttribute("Score", m_Score)
            .SetEventAttribute("WinSum", _WinSum)
            .SetEventAttribute("IsBonusGameActive", _IsBonusGameActive ? 1 : -1)
            .SetEventAttribute("BonusIconType", _BonusIconType)
            .SetEventAttribute("BonusSpinCount", _BonusSpinCount)
            .SetEventAttribute("ID", m_MatchID)
            .Send((SetMatchResponse) => { });
    }

    /// <summary>
    /// Restores a saved round and refreshes the score, spin and time labels; calling it before
    /// StartGame lets the saved match ID decide whether matchmaking resumes.
    /// </summary>
    public void LoadPlayerStates(string _MatchID, int _Score, int _SpinLeft, float _TimeLeft)
    {
        m_MatchID = _MatchID;
        m_Score = _Score;
        m_SpinLeft = _SpinLeft;
        m_TimeLeft = _TimeLeft;
        ScoreText.text = m_Score.ToString();
        SpinLeftText.text = m_SpinLeft.ToString();
        SetTimeText(m_TimeLeft);
    }

    /// <summary>
    /// The bottom bar is shown at once only when no bonus game is running.
    /// </summary>
    public void StartGame()
    {
        m_IsActive = true;
        ParticipiantsUI.SetActive(true);
        if (!m_SlotMachine.IsBonusGameActive())
        {
            SetUIVisible(true, false);
        }
        if (m_MatchID != null && m_MatchID != string.Empty)
        {
            // A resumed match that is still single keeps looking for opponents.
            if (!m_MatchID.Contains(SingleMatchKey))
            {
                return;
            }
        }
        else
        {
            // A new round gets a placeholder ID from the game clock, e.g. "Single_12.5", and
            // registers it with the server right away.
            m_MatchID = SingleMatchKey + Time.time;
            SendAddMatchReguest(m_MatchID);
        }
        // When the server pairs the player, the placeholder entry is deleted and the player is
        // added to the real match; that add's reply then refreshes the leaderboard and saves the
        // slot state.
        MatchFoundMessage.Listener = (MatchFoundMessage message) =>
        {
            SendDeleteMatchReguest(m_MatchID);

            m_MatchID = message.MatchId;
            SendAddMatchReguest(m_MatchID);
        };

        // The matchmaking request is sent now and, through CreateMatch, repeated every
        // CreateMatchPeriod seconds until a reply reports a match.
        CreateMatch();
    }

    private void OnDestroy()
    {
        // The listener is static; it must not outlive this game.
        MatchFoundMessage.Listener = null;
    }

    public void CreateMatch()
    {
        new LogEventRequest()
            .SetEventKey("CREATE_MATCH")
            .SetEventAttribute("MatchShortCode", m_TournamentType)
            .SetEventAttribute("Skill", m_EntryCost)
            .Send((MatchResponse) =>
            {
                // Both errors and "no match yet" replies schedule one retry; a reply reporting a
                // match schedules nothing more.
                if (MatchResponse.HasErrors || !MatchResponse.ScriptData.GetBoolean("IsMatchFound").Value)
                {
                    StartCoroutine(DelayAction(CreateMatchPeriod, () => { CreateMatch(); }));
                }
            });
    }

    /// <summary>
    /// Runs the callback once after the given seconds of scaled game time; as a coroutine of this
    /// component it stops if the object is destroyed or its GameObject deactivated.
    /// </summary>
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback.Invoke();
    }

    /// <summary>
    /// With animation the bottom bar stays active and its Animator plays the show or hide state;
    /// without it the bar is switched on or off directly.
    /// </summary>
    public void SetUIVisible(bool _IsVisible, bool _WithAnimation)
    {
        if (_WithAnimation)
        {
            if (_IsVisible)
            {
                BottomUI.GetComponent<Animator>().PlayInFixedTime("BonusBottomUIAnimVisible");
            } else
            {
                BottomUI.GetComponent<Animator>().PlayInFixedTime("BonusBottomUIAnimInvisible");
            }
        } else
        {
            BottomUI.SetActive(_IsVisible);
        }
 
    }

    /// <summary>
    /// Every score gain is pushed to the server at once, which also restarts the periodic push
    /// timer.
    /// </summary>
    public void AddScore(int _Score)
    {
        m_Score += _Score;
        ScoreText.text = m_Score.ToString();
        UpdateMatchData();
    }

    public void SetWin(int _Win)
    {
        WinText.text = _Win.ToString();
    }

    public int GetScore()
    {
        return m_Score;
    }

    public int GetSpinCount()
    {
        return m_SpinLeft;
    }

    public float GetTime()
    {
        return m_TimeLeft;
    }

    /// <summary>
    /// The counter may go below zero; the label then keeps its last non-negative value. Each spin
    /// also pushes the score.
    /// </summary>
    public void Spin()
    {
        m_SpinLeft--;
        if (m_SpinLeft >= 0)
        {
            SpinLeftText.text = m_SpinLeft.ToString();
        }
        UpdateMatchData();
    }

    /// <summary>
    /// True only while both spins and time remain, e.g. 3 spins with 0.2 s left gives true, 0 spins
    /// gives false.
    /// </summary>
    public bool CanContinueGame()
    {
        return m_SpinLeft > 0 && m_TimeLeft > 0;
    }

    /// <summary>
    /// Time and the push timer freeze during bonus games and after GameOver. Once time reaches
    /// zero, OnTournamentTimeFinished is called on every frame the round stays active.
    /// </summary>
    void Update()
    {
        if (!m_IsActive || m_SlotMachine.IsBonusGameActive())
        {
            return;
        }
        m_TimeLeft -= Time.deltaTime;
        // The label stops at 00:00 instead of showing negative time.
        if (m_TimeLeft >= 0)
        {
            SetTimeText(m_TimeLeft);
        }
        if (m_TimeLeft <= 0)
        {
            m_SlotMachine.OnTournamentTimeFinished();
        }
        
        m_UpdateDataTime += Time.deltaTime;
        if (m_UpdateDataTime >= UpdateMatchTime)
        {
            UpdateMatchData();
        }
    }

    /// <summary>
    /// Ranks participants by score and fills the fixed UI rows, hiding rows beyond the participant
    /// count. When there are more participants than rows and the local player ranks below the
    /// second-to-last row, the lower half of the rows is redrawn as a window around the player.
    /// </summary>
    private void UpdateParticipantsData()
    {
        m_ParticipantsData = m_ParticipantsData.OrderByDescending(x => x.m_Score).ToList();
        int ParticipantsCount = ParticipantsUI.Count;
        for (int i = 0; i < ParticipantsCount; i++)
        {
            if (i >= m_ParticipantsData.Count)
            {
                ParticipantsUI[i].gameObject.SetActive(false);
                continue;
            } else
            {
                ParticipantsUI[i].gameObject.SetActive(true);
            }
            ParticipantsUI[i].SetData(i + 1, m_ParticipantsData[i].m_Name, m_ParticipantsData[i].m_FBId, m_ParticipantsData[i].m_Score);
        }

        // E.g. 6 rows, 10 participants, player at index 7: rows 3 to 5 show indices 6 to 8 (places
        // 7 to 9); if the player is last (index 9), the window shifts one further, to indices 7 to
        // 9, so the player stays on screen.
        int MinParticipantCount = ParticipantsCount / 2;
        int MainUserIndex = m_ParticipantsData.FindIndex(x => x.m_FBId == UserManager.Instance.GetFBId());
        if (m_ParticipantsData.Count > ParticipantsCount && MainUserIndex > ParticipantsCount - 2)
        {
            int ShiftIndex = 1;
            if (MainUserIndex == m_ParticipantsData.Count - 1)
            {
                ShiftIndex = 2;
            }

            for (int i = 0; i < ParticipantsCount - MinParticipantCount; i++)
            {
                int Index = MainUserIndex + i - ShiftIndex;
                ParticipantsUI[i + MinParticipantCount].gameObject.SetActive(true);
                ParticipantsUI[i + MinParticipantCount].SetData(
                    Index + 1,
                    m_ParticipantsData[Index].m_Name,
                    m_ParticipantsData[Index].m_FBId,
                    m_ParticipantsData[Index].m_Score
                    );
            }
        }
    }

    /// <summary>
    /// Resets the push timer. With no match or a placeholder match it shows the local player alone;
    /// otherwise it sends the score to the match and rebuilds the list from the returned Players.
    /// An error reply leaves the old list on screen.
    /// </summary>
    private void UpdateMatchData()
    {
        m_UpdateDataTime = 0f;

        if (m_MatchID == null || m_MatchID.Contains(SingleMatchKey))
        {
            m_ParticipantsData.Clear();
            m_ParticipantsData.Add(new CParticipantData(UserManager.Instance.GetName(), UserManager.Instance.GetFBId(), m_Score));
            UpdateParticipantsData();
        } else
        {
            new LogEventRequest()
                .SetEventKey("SET_MATCH_DATA")
                .SetEventAttribute("PlayerFBID", UserManager.Instance.GetFBId())
                .SetEventAttribute("PlayerName", UserManager.Instance.GetName())
                .SetEventAttribute("PlayerScore", m_Score)
                .SetEventAttribute("EntryCost", m_EntryCost)
                .SetEventAttribute("MatchID", m_MatchID)
                .SetEventAttribute("MatchType", m_TournamentType)
                .Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        return;
                    }
                    m_ParticipantsData.Clear();
                    List<GSData> PlayersData = response.ScriptData.GetGSDataList("Players");
                    foreach (GSData PlayerData in PlayersData)
                    {
                        m_ParticipantsData.Add(new CParticipantData(
                            PlayerData.GetString("PlayerName"),
                            PlayerData.GetString("PlayerFBID"),
                            PlayerData.GetInt("PlayerScore").Value
                            ));
                    }
                    UpdateParticipantsData();
                });

        }
    }

    /// <summary>
    /// Formats seconds as mm:ss, e.g. 125.4 gives 02:05; minutes are not capped at 59.
    /// </summary>
    private void SetTimeText(float _Time)
    {
        string minutes = Mathf.Floor(_Time / 60).ToString("00");
        string seconds = Mathf.Floor(_Time % 60).ToString("00");

        TimeLeftText.text = minutes + ":" + seconds;
    }

    /// <summary>
    /// Marks the match complete on the server and stops Update, freezing the timer and periodic
    /// pushes.
    /// </summary>
    public void GameOver()
    {
        new LogEventRequest()
            .SetEventKey("USER_MATCH_COMPLETE")
            .SetEventAttribute("ID", m_MatchID)
            .Send((SetMatchResponse) => { });
        m_IsActive = false;
    }

    /// <summary>
    /// Adds the player to the given match. On any reply, error or not, the leaderboard is refreshed
    /// and the slot machine saves its state.
    /// </summary>
    private void SendAddMatchReguest(string _MatchID)
    {
        if (_MatchID == null)
        {
            return;
        }
        new LogEventRequest()
            .SetEventKey("USER_MATCH_ADD")
            .SetEventAttribute("ID", _MatchID)
            .SetEventAttribute("Type", m_TournamentType)
            .SetEventAttribute("EntryCost", m_EntryCost)
            .Send((response) =>
            {
                UpdateMatchData();
                m_SlotMachine.SavePlayerStates();
            });
    }

    /// <summary>
    /// Removes the player from the given match; a null ID sends nothing, and the reply is ignored.
    /// </summary>
    private void SendDeleteMatchReguest(string _MatchID)
    {
        if (_MatchID == null)
        {
            return;
        }
        new LogEventRequest()
            .SetEventKey("USER_MATCH_DELETE")
            .SetEventAttribute("ID", _MatchID)
            .Send((response) =>
            {

            });
    }
}

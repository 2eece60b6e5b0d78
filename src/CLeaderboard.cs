/*
 * Shows the player's name, stored credits and social avatar, then fills one of four scroll pages
 * with ranked rows from a GameSparks leaderboard. Each tab button plays a click sound and calls
 * SelectLeaderboardGroupByIndex, whose index picks both the short code in m_LeaderboardTypes and
 * the page in LeaderboardPages, so the two lists must stay in the same order. Loading a page is a
 * chain of two requests: the top-entries request clears and rebuilds the rows, then a one-entry
 * around-me request fills the player's own rank line. The exit button waits ExitTimeout seconds
 * before loading the lobby, so the close sound can play.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using GameSparks;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using CLeaderboardData = LeaderboardScript.CLeaderboardData;

public class CLeaderboard: MonoBehaviour
{
    private AudioSource m_Audio;

    public float ExitTimeout = 1f;
    /// <summary>
    /// Number of entries asked from the server for each page; together with PanelOffsetY it also
    /// bounds how tall the content can get.
    /// </summary>
    public int LeaderboardPlayersCount = 100;
    /// <summary>
    /// Vertical spacing between rows, in local units; 100 rows at 80 give content 8000 units tall.
    /// </summary>
    public int PanelOffsetY = 80;

    public Image UserAvatarImage;
    public Text UserNameText;
    public Text UserNameTextBg;
    public TMPro.TextMeshProUGUI UserCreditsText;

    public List<Toggle> LeaderboardTypeButtons;
    public List<ScrollRect> LeaderboardPages;
    public CLeaderboardPanel LeaderboardPanelBase;

    public Text UserLeaderboardPlaceText;
    public Text UserLeaderboardNameText;
    public Text UserLeaderboardScoreText;
    /// <summary>
    /// Filled in Start; entries 0 to 3 must line up with LeaderboardTypeButtons and
    /// LeaderboardPages.
    /// </summary>
    private List<string> m_LeaderboardTypes = new List<string>();

    public AudioClip SelectMenu;
    public AudioClip BackClose;

    /// <summary>
    /// Инициализация
    /// </summary>
    void Start()
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();
        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();

        // Read from the same obscured prefs key that the loading screen seeds with default credits
        // on first launch.
        int Credits = ObscuredPrefs.GetInt("Credits");
        UserCreditsText.text = Credits.ToString();

        // The avatar arrives through a callback; if no sprite comes back, the image keeps whatever
        // sprite it already had.
        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 210);

        m_LeaderboardTypes.Add("TOTAL_SCORE");
        m_LeaderboardTypes.Add("DAILY_SCORE");
        m_LeaderboardTypes.Add("WEEKLY_SCORE");
        m_LeaderboardTypes.Add("MONTHLY_SCORE");

        // Loads the total ranking so the screen opens on the first tab.
        SelectLeaderboardGroupByIndex(0);
    }

    public void OnTotalButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(0);
    }

    public void OnDailyButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(1);
    }

    public void OnWeeklyButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(2);
    }

    public void OnMonthlyButtonClick()
    {
        m_Audio.PlayOneShot(SelectMenu);
        SelectLeaderboardGroupByIndex(3);
    }

    public void OnExitButtonClick()
    {
        m_Audio.PlayOneShot(BackClose);
        StartCoroutine(DelayAction(ExitTimeout, () =>
        {
            SceneManager.LoadScene("Lobby");
        }));
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    private void SelectLeaderboardGroupByIndex(int _Index)
    {

        // The request is asynchronous, so the page switch at the end of this method runs at once,
        // before any data arrives.
        new LeaderboardDataRequest()
            .SetLeaderboardShortCode(m_LeaderboardTypes[_Index])
            .SetEntryCount(LeaderboardPlayersCount)
            .Send((LeaderboardDataResponse response) => {
                if (response.HasErrors)
                {
                    // On error this page keeps its old rows and the player's line is not updated.
                    return;
                }

                // Old rows are destroyed before new ones are built, so repeated clicks on the same
                // tab don't stack duplicate rows.
                foreach (Transform t in LeaderboardPages[_Index].content)
                {
                    if (t != null)
                    {
                        Destroy(t.gameObject);
                    }
                }

                List<CLeaderboardData> Leaderboard = new List<CLeaderboardData>();

                foreach (LeaderboardDataResponse._LeaderboardData entry in response.Data)
                {
                    int Rank = (int)entry.Rank;
                    string Name = entry.UserName;
                    // The score is read from the entry's "Score" field and cast to int.
                    int Score = (int)entry.GetNumberValue("Score");
                    Leaderboard.Add(new CLeaderboardData(Rank, string.Empty, Name, string.Empty, Score));
                }

                // Content height is row count times spacing, e.g. 25 entries × 80 = 2000, so the
                // scroll range covers exactly the rows.
                LeaderboardPages[_Index].content.sizeDelta = new Vector2(0f, Leaderboard.Count * PanelOffsetY);

                for (int i = 0; i < Leaderboard.Count; i++)
                {
                    CLeaderboardPanel LeaderboardPanel = Instantiate(LeaderboardPanelBase);
                    // Row i sits i × PanelOffsetY below the top; id and country are passed empty,
                    // so rows show neither.
                    LeaderboardPanel.Init(Leaderboard[i].m_Rank, string.Empty, Leaderboard[i].m_Name, string.Empty, Leaderboard[i].m_Score, i * PanelOffsetY, LeaderboardPages[_Index].content);
                }

                // Nested inside the first callback, so the player's line is only requested after
                // the list loaded without errors.
                new AroundMeLeaderboardRequest()
                    .SetLeaderboardShortCode(m_LeaderboardTypes[_Index])
                    .SetEntryCount(1)
                    .Send((AroundMeLeaderboardResponse AroundMeResponse) => {
                        if (AroundMeResponse.HasErrors)
                        {
                            return;
                        }

                        foreach (AroundMeLeaderboardResponse._LeaderboardData player in AroundMeResponse.Data)
                        {
                            // Only the entry with the signed-in player's id fills the summary
                            // line; any other entry returned is skipped.
                            if (player.UserId != UserManager.Instance.GetID())
                            {
                                continue;
                            }

                            UserLeaderboardPlaceText.text = player.Rank.ToString() + ".";
                            UserLeaderboardNameText.text = player.UserName;
                            UserLeaderboardScoreText.text = player.GetNumberValue("Score").ToString();
                        }
                    });
            });

        // Only the selected page is shown; the others keep their rows but stay hidden.
        for (int i = 0; i < LeaderboardPages.Count; i++)
        {
            LeaderboardPages[i].gameObject.SetActive(i == _Index);
        }
    }
}

/*
 * LeaderboardBuild clears the rows, fetches the top entries of TOTAL_SCORE, then fetches the
 * user's own entry. The second request is nested in the first, so the list is complete before the
 * user's entry is merged in. When UserManager.UserIsLock is set, the user's server entry is left
 * out and the "you" texts are hidden. The user is added back with the locally saved credits as
 * score, and the list is sorted and re-ranked. Otherwise the server's order and ranks are kept. If
 * either request fails, the content stays empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class LeaderboardScript : MonoBehaviour
{
  [HideInInspector]
  public MenuControllerScript MenuController;
  
  public CLeaderboardPanel LeaderboardPanelBase;
  public ScrollRect LeaderboardScrollRect;
  /// <summary>
  /// The number of entries asked for in the first request.
  /// </summary>
  public int LeaderboardPlayersCount = 100;
  public int PanelOffsetY = 80;
  public Text YouPlaceText;
  public Text YouNameText;
  public Text YouCountryText;
  public Text YouCreditsText;

  /// <summary>
  /// m_Rank is writable because the locked case renumbers the entries after sorting.
  /// </summary>
  public class CLeaderboardData
  {
    public string m_Id;
    public int m_Rank;
    public string m_Name;
    public string m_Country;
    public int m_Score;

    public CLeaderboardData(int _Rank, string _Id, string _Name, string _Country, int _Score)
    {
      m_Rank = _Rank;
      m_Id = _Id;
      m_Name = _Name;
      m_Country = _Country;
      m_Score = _Score;
    }
  }

  public void InitLeaderboardController(MenuControllerScript Delegate)
  {
    MenuController = Delegate;
  }

  public void LeaderboardBuild()
  {
    // Read before both requests; in the locked case it becomes the user's score in the list.
    int LocalCredits = ObscuredPrefs.GetInt("Credits");
    YouPlaceText.gameObject.SetActive(!UserManager.Instance.UserIsLock);
    YouNameText.gameObject.SetActive(!UserManager.Instance.UserIsLock);
    YouCountryText.gameObject.SetActive(!UserManager.Instance.UserIsLock);
    YouCreditsText.gameObject.SetActive(!UserManager.Instance.UserIsLock);
    ClearLeaderboardContent();
    new LeaderboardDataRequest().SetLeaderboardShortCode("TOTAL_SCORE").SetEntryCount(LeaderboardPlayersCount).Send((response) =>
    {
      if (response.HasErrors)
        return;
      List<CLeaderboardData> LeaderboardTypeData = new List<CLeaderboardData>();
      List<CLeaderboardData> SortedLeaderboardTypeData = null;
      foreach (var entry in response.Data)
      {
        bool IsCountPlayer = false;
        // When locked, the user's server entry is skipped so that only the local-credits entry
        // added later appears.
        if (entry.UserId == UserManager.Instance.GetID() && UserManager.Instance.UserIsLock)
        {
          IsCountPlayer = true;
        }
        if (!IsCountPlayer)
        {
          string Id = entry.ExternalIds.GetString("FB");
          int Rank = (int)entry.Rank;
          string Name = entry.UserName;
          string Country = entry.Country;
          int Score = (int)entry.GetNumberValue("Score");
          LeaderboardTypeData.Add(new CLeaderboardData(Rank, Id, Name, Country, Score));
        }
      }
      new AroundMeLeaderboardRequest().SetLeaderboardShortCode("TOTAL_SCORE").SetEntryCount(1).Send((AroundMeResponse) =>
      {
        if (AroundMeResponse.HasErrors)
          return;
        foreach (var entry in AroundMeResponse.Data)
        {
          if (entry.UserId != UserManager.Instance.GetID())
            continue;
          YouPlaceText.text = entry.Rank.ToString();
          YouCountryText.text = entry.Country;
          YouCreditsText.text = UserManager.Instance.FormatCredits((int)entry.GetNumberValue("Score"));
          if (UserManager.Instance.UserIsLock)
          {
            // Rank 0 is temporary; the sort below assigns the real rank.
            LeaderboardTypeData.Add(new CLeaderboardData(0, entry.ExternalIds.GetString("FB"), entry.UserName, entry.Country, LocalCredits));
          }
        }
        if (UserManager.Instance.UserIsLock)
        {
          int Rank = 1;
          // OrderByDescending keeps equal scores in insertion order, so the user, added last, goes
          // below others with the same score. For example, 500, 300 and a local 400 become ranks
          // 1, 2 and 3 as 500, 400, 300.
          SortedLeaderboardTypeData = LeaderboardTypeData.OrderByDescending(x => x.m_Score).ToList();
          foreach (var entry in SortedLeaderboardTypeData)
          {
            entry.m_Rank = Rank;
            ++Rank;
          }

        }
        else
        {
          SortedLeaderboardTypeData = LeaderboardTypeData;
        }
        // Height is rows times spacing plus 80: 100 rows at 80 give 8080.
        LeaderboardScrollRect.content.sizeDelta = new Vector2(0, (SortedLeaderboardTypeData.Count * PanelOffsetY) + 80);
        LeaderboardScrollRect.content.anchoredPosition = new Vector2(0, -7040.087f);
        for (int Index = 0; Index < SortedLeaderboardTypeData.Count; Index++)
        {
          CLeaderboardPanel Panel = Instantiate(LeaderboardPanelBase);
          // Rows are centred on zero by integer division: with 100 rows, index 0 sits at -4000 and
          // index 99 at 3920.
          Panel.Init(SortedLeaderboardTypeData[Index].m_Rank,
                     SortedLeaderboardTypeData[Index].m_Id,
                     SortedLeaderboardTypeData[Index].m_Name,
                     SortedLeaderboardTypeData[Index].m_Country,
                     SortedLeaderboardTypeData[Index].m_Score,
                     (Index - SortedLeaderboardTypeData.Count / 2) * PanelOffsetY,
                     LeaderboardScrollRect.content);
        }
        StartCoroutine(LoadPhotoImages());
      });
    });
  }

  /// <summary>
  /// Children are removed from the last to the first.
  /// </summary>
  private void ClearLeaderboardContent()
  {
    int ChildCount = LeaderboardScrollRect.content.transform.childCount;
    for (int ChildIndex = ChildCount - 1; ChildIndex >= 0; --ChildIndex)
    {
      Destroy(LeaderboardScrollRect.content.transform.GetChild(ChildIndex).gameObject);
    }
  }

  /// <summary>
  /// Photos load one at a time, each waiting for the previous one. Rows are skipped while
  /// MenuController.LastShowPanelIndex is not 1, and children without a CLeaderboardPanel are
  /// skipped.
  /// </summary>
  private IEnumerator LoadPhotoImages()
  {
    for (int ChildIndex = 0; ChildIndex < LeaderboardScrollRect.content.transform.childCount; ChildIndex++)
    {
      if(MenuController.LastShowPanelIndex == 1)
      {
        CLeaderboardPanel panelScript = LeaderboardScrollRect.content.transform.GetChild(ChildIndex).gameObject.GetComponent<CLeaderboardPanel>();
        if (panelScript != null)
        {
            yield return StartCoroutine(panelScript.LoadPhotoImage());
        }
      }  
    }
  }

}

/*
 * Start fills the header from UserManager and the saved Credits value, then builds one prize row
 * per prize-pool entry of the current tournament. The rows are stacked at a fixed spacing inside a
 * scroll view whose content height is sized to fit them. The entry cost and the credit balance are
 * read once in Start and kept in two fields. Each play handler checks them through
 * HasEnoughCredits, marks a tournament as active, saves the reduced balance and loads a scene. The
 * exit handler waits ExitTimeout seconds before loading the tournaments menu, so the close sound
 * plays before the scene changes.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shows the selected tournament's player count, duration, entry cost and prize table, and charges
/// the entry cost when a play button is pressed and the credits cover it.
/// </summary>
public class CTournamentInfo : MonoBehaviour
{
  #region Public variables

  // Main menu controller
  public LobbyControllerScript LobbyController;
  /// <summary>
  /// Set in Start; every button handler plays through it, so they rely on Start having run first.
  /// </summary>
  private AudioSource m_Audio;
  public Image UserAvatarImage;
  public Text UserNameText;
  public Text UserNameTextBg;
  public TextMeshProUGUI UserCreditsText;
  public TextMeshProUGUI TournamentPlayerCountText;
  public TextMeshProUGUI TournamentDurationText;
  public TextMeshProUGUI TournamentEntryCostText;
  public CPrizePoolPanel PrizePoolPanelBase;
  public ScrollRect PrizePoolPage;
  public GameObject NotEnoughCreditPanel;
  /// <summary>
  /// Used both as the height of each prize row and as the step between rows, so the content height
  /// and the row positions stay in step.
  /// </summary>
  public int PrizePoolPanelOffsetY = 80;
  public AudioClip ButtonClick;
  public AudioClip BackClose;

  public float ExitTimeout = 1f;
  #endregion

  #region Private variables

  /// <summary>
  /// Copied in Start and never refreshed, so a later change to the stored credits or cost is not
  /// seen until the scene reloads.
  /// </summary>
  private int m_EntryCost;
  private int m_Credits;
  #endregion

  private void Start()
  {
    // GameObject.Find needs an object named MainCamera in the scene; without one this line throws
    // and the rest of Start never runs.
    GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
    m_Audio = GetComponent<AudioSource>();
    UserNameText.text = UserManager.Instance.GetName();   
    UserNameTextBg.text = UserManager.Instance.GetName();
    m_Credits = ObscuredPrefs.GetInt("Credits");
    UserCreditsText.text = m_Credits.ToString();
    // The default sprite stays unless the callback returns a sprite.
    UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Sprite Avatar) =>
    {
      if (Avatar)
      {
        UserAvatarImage.sprite = Avatar;
      }
    }, 210);

    string Type = UserManager.Instance.GetCurrentTournamentType();
    CTournamentData TournamentData = UserManager.Instance.GetTournamentData(Type);
    m_EntryCost = UserManager.Instance.GetCurrentTournamentEntryCost();
    float Time = UserManager.Instance.GetTournamentTime();
    // Time is split into whole minutes and seconds, each padded to two digits: 125 gives 02 and
    // 05, shown as 02:05.
    string Minutes = Mathf.Floor(Time / 60).ToString("00");
    string Seconds = Mathf.Floor(Time % 60).ToString("00");
    int PlayersCount = TournamentData.m_PlayersCount;
    List<float> PrizePool = TournamentData.m_PrizePool;
    // Content height is rows times spacing: 5 prizes at 80 give 400.
    PrizePoolPage.content.sizeDelta = new Vector2(PrizePoolPage.content.sizeDelta.x, PrizePool.Count * PrizePoolPanelOffsetY);
    for (int Index = 0; Index < PrizePool.Count; Index++)
    {
      CPrizePoolPanel Panel = Instantiate(PrizePoolPanelBase);
      // Each prize is the fraction of the total entry pool, rounded up: 10 players, cost 100 and a
      // fraction of 0.333 give 333, and a fraction of 0.5 gives 500.
      Panel.Init(Index + 1, Mathf.CeilToInt(PlayersCount * m_EntryCost * PrizePool[Index]), PrizePoolPanelOffsetY * Index, PrizePoolPage.content);
    }

    TournamentPlayerCountText.text = PlayersCount.ToString();
    TournamentDurationText.text = Minutes + ":" + Seconds;
    TournamentEntryCostText.text = m_EntryCost.ToString();
  }

  public void OnPlayButtonClick()
  {
      m_Audio.PlayOneShot(ButtonClick);
    if (!HasEnoughCredits())
    {
      return;
    }
    // The new balance is taken from the value read in Start, not from a fresh read of the stored
    // credits.
    int NewCreditsCount = m_Credits - m_EntryCost;
    // The tournament flag is saved before the balance is written and before the scene changes.
    ObscuredPrefs.SetBool("IsTournamentActive", true);
    ObscuredPrefs.Save();
    UserManager.Instance.SaveUserStates(NewCreditsCount);
    SceneManager.LoadScene("Slot1");
  }
  /// <summary>
  /// Same charge sequence as OnPlayButtonClick, but it goes through the asset-bundle loading scene.
  /// </summary>
  public void OnSlot1PlayButtonClick()
  {
    m_Audio.PlayOneShot(ButtonClick);
    if (!HasEnoughCredits())
    {
      return;
    }
    int NewCreditsCount = m_Credits - m_EntryCost;
    ObscuredPrefs.SetBool("IsTournamentActive", true);
    ObscuredPrefs.Save();
    UserManager.Instance.SaveUserStates(NewCreditsCount);
    SceneManager.LoadScene("LoadingAssetBundleScene");
  }

  /// <summary>
  /// Matches OnSlot1PlayButtonClick step for step.
  /// </summary>
  public void OnSlot2PlayButtonClick()
  {
    m_Audio.PlayOneShot(ButtonClick);
    if (!HasEnoughCredits())
    {
      return;
    }
    int NewCreditsCount = m_Credits - m_EntryCost;
    ObscuredPrefs.SetBool("IsTournamentActive", true);
    ObscuredPrefs.Save();
    UserManager.Instance.SaveUserStates(NewCreditsCount);
    SceneManager.LoadScene("LoadingAssetBundleScene");
  }

  public void OnExitButtonCkick()
  {
     m_Audio.PlayOneShot(BackClose);
    StartCoroutine(DelayAction(ExitTimeout, () =>
    {
      SceneManager.LoadScene("TournamentsMenu");
    }));
  }

  /// <summary>
  /// Shows the not-enough-credit panel instead of charging when the credits read in Start don't
  /// cover the entry cost.
  /// </summary>
  private bool HasEnoughCredits()
  {
    // Equal values pass: with 100 credits and a cost of 100, entry is allowed and the balance
    // drops to 0.
    if (m_Credits < m_EntryCost)
    {
      NotEnoughCreditPanel.SetActive(true);
      return false;
    }
    return true;
  }

  /// <summary>
  /// WaitForSeconds uses scaled time, and the callback is skipped if this object is destroyed
  /// before the wait ends.
  /// </summary>
  private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
  {
    yield return new WaitForSeconds(_DeltaTime);
    _Callback();
  }
}

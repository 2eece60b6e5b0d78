/*
 * Start shows the name and saved credits, and stops there unless the user is logged in to
 * Facebook. Otherwise it loads the avatar, links four toggles to OnTournamentButtonClick, and
 * requests the Tournaments property from GameSparks. That response stores the spin count and
 * timings in UserManager, keeps the entry-cost and tournament lists, rebuilds UserManager's
 * tournament data, and enables one toggle per tournament. Turning a toggle on calls
 * SelectTournamentGroupByIndex, which records the group and asks the server for match state. It
 * then rebuilds that group's page with one play button per entry cost and shows only that page.
 * canPlaySound stays false until the first page is built, so toggle changes made during setup are
 * silent.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CTournamentsMenu : MonoBehaviour
{
    #region Public variables

    private AudioSource m_Audio;
    public Image UserAvatarImage;
    public Text UserNameText;
    public Text UserNameTextBg;
    public TextMeshProUGUI UserCreditsText;
    public TextMeshProUGUI TournamentDescriptionText;
    /// <summary>
    /// Start reads indexes 0 to 3, so this list needs at least four toggles; tournament i in the
    /// server list drives toggle i.
    /// </summary>
    public List<Toggle> TournamentTypeButtons = new List<Toggle>();
    /// <summary>
    /// Parallel to TournamentTypeButtons: toggle i shows page i.
    /// </summary>
    public List<RectTransform> TournamentPages = new List<RectTransform>();
    public CTournamentButton TournamentPlayPlankBase;
    public int TournamentButtonOffsetY = 80;
    public AudioClip SelectMenu;
    public AudioClip ButtonClick;
    public AudioClip BackClose;
    public float ExitTimeout = 1f;
    #endregion

    #region Private variables

    private int m_Credits;
    /// <summary>
    /// Both lists stay null until the Tournaments response arrives, and
    /// SelectTournamentGroupByIndex needs them set.
    /// </summary>
    private List<GSData> m_EntryCosts = null;
    private List<GSData> m_TournamentsData = null;
    /// <summary>
    /// Set to true only after a page has been built, so the isOn change made while loading plays no
    /// sound.
    /// </summary>
    private bool canPlaySound;
    #endregion

    private void Start()
    {
      canPlaySound = false;
      GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        m_Audio = GetComponent<AudioSource>();
        UserNameText.text = UserManager.Instance.GetName();
        UserNameTextBg.text = UserManager.Instance.GetName();
        m_Credits = ObscuredPrefs.GetInt("Credits");
        UserCreditsText.text = m_Credits.ToString();
        if (!UserManager.Instance.IsFBLoggedIn())
        {
          return;
        }
        UserManager.Instance.GetFBAvatar(UserManager.Instance.GetFBId(), (Sprite Avatar) =>
        {
            if (Avatar)
            {
                UserAvatarImage.sprite = Avatar;
            }
        }, 210);
        // Each listener passes its own fixed index; the sound plays on both on and off, but only
        // on selects a group.
        TournamentTypeButtons[0].onValueChanged.AddListener((bool value) =>
        {
            if (canPlaySound)
            m_Audio.PlayOneShot(SelectMenu);
            OnTournamentButtonClick(0, value);
        });
        TournamentTypeButtons[1].onValueChanged.AddListener((bool value) =>
        {
            if (canPlaySound)
            m_Audio.PlayOneShot(SelectMenu);
            OnTournamentButtonClick(1, value);
        });
        TournamentTypeButtons[2].onValueChanged.AddListener((bool value) =>
        {
            if (canPlaySound)
            m_Audio.PlayOneShot(SelectMenu);
            OnTournamentButtonClick(2, value);
        });

        TournamentTypeButtons[3].onValueChanged.AddListener((bool value) =>
        {
            if (canPlaySound)
            m_Audio.PlayOneShot(SelectMenu);
            OnTournamentButtonClick(3, value);
        });
        //Get General Tournaments Container
        new GetPropertyRequest().SetPropertyShortCode("Tournaments").Send((PropertyResponse) => {
        // On error the toggles are left as they are and no page is built.
        if (PropertyResponse.HasErrors)
            return;

        GSData TournamentsData = PropertyResponse.Property;
        // The int casts take GetInt's result as given, so they assume each key is present in the
        // property.
        UserManager.Instance.SetTournamentSpinCount((int)TournamentsData.GetInt("TM_SpinCount"));
        UserManager.Instance.SetTournamentTime((int)TournamentsData.GetInt("TM_Time"));
        UserManager.Instance.SetTournamentConnectTime((int)TournamentsData.GetInt("TM_ConnectTime"));
        m_EntryCosts = TournamentsData.GetGSDataList("TM_EntryCosts");
        m_TournamentsData = TournamentsData.GetGSDataList("TM_List");
        // Cleared first so that a repeated Start does not add the same tournaments twice.
        UserManager.Instance.ClearTournamentData();
        // There must not be more tournaments than toggles, or the index into TournamentTypeButtons
        // runs past its end.
        for (int Index = 0; Index < m_TournamentsData.Count; Index++)
        {
          GSData TournamentData = m_TournamentsData[Index];
          bool IsActive = (bool)m_TournamentsData[Index].GetBoolean("Active");
          string Type = TournamentData.GetString("ShortCode");
          int PlayersCount = (int)TournamentData.GetInt("PlayersCount");
          string Name = TournamentData.GetString("Name");
          string Description = TournamentData.GetString("Description");
          CTournamentData NewData = new CTournamentData(Type, PlayersCount, TournamentData.GetFloatList("PrizePoolPercent"), Name, Description);
          UserManager.Instance.AddTournamentData(Type, NewData);
          TournamentTypeButtons[Index].gameObject.SetActive(true);
          // Inactive tournaments are shown but cannot be clicked.
          TournamentTypeButtons[Index].interactable = IsActive;
          // Turning the saved group on fires onValueChanged, which builds that page while
          // canPlaySound is still false.
          TournamentTypeButtons[Index].isOn = Index == UserManager.Instance.GetTournamentGroupID();
        }
      });
    }

    /// <summary>
    /// Turning a toggle off does nothing here; only the toggle that is turned on rebuilds a page.
    /// </summary>
    public void OnTournamentButtonClick(int _Index, bool _IsActive)
    {
      if (_IsActive)
      {
        SelectTournamentGroupByIndex(_Index);
      }
    }

    public void OnHistoryButtonClick()
    {
         m_Audio.PlayOneShot(ButtonClick);
        SceneManager.LoadScene("TournamentsHistory");
    }

    public void OnExitButtonClick()
    {
      m_Audio.PlayOneShot(BackClose);
      // The delay lets the close sound play before the Lobby scene loads.
      StartCoroutine(DelayAction(ExitTimeout, () =>
      {
        SceneManager.LoadScene("Lobby");
      }));
    }

    private IEnumerator DelayAction(float _DeltaTime, System.Action _Callback)
    {
      yield return new WaitForSeconds(_DeltaTime);
      _Callback();
    }

    private void SelectTournamentGroupByIndex(int _Index)
    {
        // The group ID is stored before the active check; the response handler compares against it
        // to drop stale answers.
        UserManager.Instance.SetTournamentGroupID(_Index);
        GSData TournamentData = m_TournamentsData[_Index];
        bool IsActive = (bool)TournamentData.GetBoolean("Active");
        if (!IsActive)
        {
            return;
        }
        string Type = TournamentData.GetString("ShortCode");
        int PlayersCount = (int)TournamentData.GetInt("PlayersCount");
        string Name = TournamentData.GetString("Name");
        string Description = TournamentData.GetString("Description");
        new LogEventRequest().SetEventKey("USER_MATCH_GET_LOST_TIME").SetEventAttribute("Type", Type).Send((LostTimeResponse) =>
        {
            if (LostTimeResponse.HasErrors)
                return;
            // Another group was chosen while this answer was on its way.
            if (UserManager.Instance.GetTournamentGroupID() != _Index)
                return;

            List<GSData> MatchesLostTime = LostTimeResponse.ScriptData.GetGSDataList("MatchesLostTime");
            // Destroy takes effect at the end of the frame, so the old rows are still present
            // alongside the new ones for the current frame.
            foreach (Transform Item in TournamentPages[_Index])
            {
                if (Item != null)
                {
                  Destroy(Item.gameObject);
                }
            }
            // One button per entry cost, including costs whose Active is false; that flag is
            // passed on as IsVisible.
            for (int Index = 0; Index < m_EntryCosts.Count; Index++)
            {
                GSData EntryCost = m_EntryCosts[Index];
                 //Get Matches Data
                string ID = null;
                int Cost = (int)EntryCost.GetInt("Cost");
                int Bet = (int)EntryCost.GetInt("Bet");
                bool IsVisible = (bool)EntryCost.GetBoolean("Active");
                // These defaults stand for a cost with no saved match: spin count from the
                // tournament settings, no time left, and a bonus icon type of -1.
                int LocalSpinCount = UserManager.Instance.GetTournamentSpinCount();
                float TimeLeft = 0f;
                int Score = 0;
                int WinSum = 0;
                bool IsBonusGameActive = false;
                int BonusIconType = -1;
                int BonusSpinCount = 0;
                // The first match whose EntryCost equals this cost supplies the saved state, and
                // the search stops there.
                foreach (GSData Match in MatchesLostTime)
                {
                    if ((int)Match.GetInt("EntryCost") == Cost)
                    {
                        ID = Match.GetString("ID");
                        LocalSpinCount = (int)Match.GetInt("SpinCount");
                        TimeLeft = (int)Match.GetInt("TimeLeft");
                        Score = (int)Match.GetInt("Score");
                        WinSum = (int)Match.GetInt("WinSum");
                        // Only a stored 1 counts as an active bonus game.
                        IsBonusGameActive = (int)Match.GetInt("IsBonusGameActive") == 1;
                        BonusIconType = (int)Match.GetInt("BonusIconType");
                        BonusSpinCount = (int)Match.GetInt("BonusSpinCount");
                        break;
                    }
                }
                CTournamentButton Panel = Instantiate(TournamentPlayPlankBase);
                // The prize passed is cost times players: a cost of 100 with 10 players gives
                // 1000. Rows are spaced TournamentButtonOffsetY apart, and the credits are the
                // ones read in Start.
                Panel.Init
                (
                    null,
                    ID, 
                    Type, 
                    Bet,
                    IsVisible,
                    LocalSpinCount, 
                    TimeLeft, 
                    Score, 
                    WinSum, 
                    IsBonusGameActive, 
                    BonusIconType, 
                    BonusSpinCount, 
                    Cost, 
                    m_Credits, 
                    Name,
                    Description,
                    Cost * PlayersCount, 
                    TournamentButtonOffsetY * Index,
                    TournamentPages[_Index]
                );
            }
            TournamentDescriptionText.text = Description;
            // Only the selected group's page stays visible.
            for (int Index = 0; Index < TournamentPages.Count; Index++)
            {
                TournamentPages[Index].gameObject.SetActive(Index == _Index);
            }
            canPlaySound = true;
        });
    }
}

/*
 * The lobby's hub, beside CLobby: on Start it hands itself to the lobby's controllers and runs
 * the update check. ShowPanel shows one panel: 0 the main menu, 1 the leaderboard, 2 the
 * tournaments, 3 the tournament history (opened from the tournaments panel, whose data it needs).
 * It keeps the credits shown in the lobby.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class MenuControllerScript : MonoBehaviour
{
    public CLobby LobbyController;
    public LeaderboardScript Leaderboard;
    public TournamentControllerScript TournamentController;
    public TournamentHistoryControllerScript TournamentHistoryController;
    public UpdateControllerScript UpdateController;
    public FavoritesControllerScript FavoritesController;
    public DebugControllerScript DebugController;

    public GameObject MainPanel;
    public Button SlotsButton;
    public Button LeaderboardButton;
    public Button TournamentsHistoryButton;
    public Text CreditsText;

    public AudioClip ButtonClick;
    public AudioClip AddCreditsSound;

    [HideInInspector]
    public int LastShowPanelIndex;

    private AudioSource m_Audio;
    private int m_Credits;

    void Start()
    {
        m_Audio = GetComponent<AudioSource>();
        m_Credits = ObscuredPrefs.GetInt("Credits");
        CreditsText.text = UserManager.Instance.FormatCredits(m_Credits);

        Leaderboard.InitLeaderboardController(this);
        UpdateController.InitUpdateController(this);
        FavoritesController.InitBuildPreviewImage(this);
        DebugController.DebugControllerInit(this);

        ShowPanel(0);
        UpdateController.CheckVersion();
    }

    public void ShowPanel(int _Index)
    {
        LastShowPanelIndex = _Index;
        MainPanel.SetActive(_Index == 0);
        Leaderboard.gameObject.SetActive(_Index == 1);
        TournamentController.gameObject.SetActive(_Index == 2);
        TournamentHistoryController.gameObject.SetActive(_Index == 3);

        if (_Index == 1)
        {
            Leaderboard.LeaderboardBuild();
        }
        else if (_Index == 2)
        {
            TournamentController.BuildTournaments(this);
        }
        else if (_Index == 3)
        {
            TournamentHistoryController.TournamentHistoryControllerInit(this);
        }
    }

    /// <summary>
    /// Opens another screen: "Leaderboard", "TournamentsMenu" or the slot's
    /// "LoadingAssetBundleScene".
    /// </summary>
    public void SceneButtonPressed(string _SceneName)
    {
        PlaySoundButtonClick();
        SceneManager.LoadScene(_SceneName);
    }

    public void AddCredits(int _Credits, bool _Save, bool _PlaySound)
    {
        m_Credits += _Credits;
        CreditsText.text = UserManager.Instance.FormatCredits(m_Credits);
        if (_Save)
        {
            UserManager.Instance.SaveUserStates(m_Credits);
        }
        if (_PlaySound)
        {
            m_Audio.PlayOneShot(AddCreditsSound);
        }
    }

    public void PlaySoundButtonClick()
    {
        m_Audio.PlayOneShot(ButtonClick);
    }
}

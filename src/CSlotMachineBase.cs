/*
 * The slot scene's machine. Start sets up the info menu and, when "IsTournamentActive" is set,
 * the tournament game for the current tournament. The reels are not in these files: a spin's win
 * is drawn with UnityEngine.Random as a stand-in for them. In normal play a spin is paid from the
 * credits at the slot's Bet; in a tournament it is paid by the match's spins, is played at the
 * entry's bet, and its win adds to the score.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class CSlotMachineBase : MonoBehaviour
{
    public static float DisplayAspect = 16f / 9f;
    public static string AntiCheatCryptoKey = "SlotsPrefsKey";

    public CMenuInfo MenuInfo;
    public CTournamentGame TournamentGame;
    public Text CreditsText;
    public int Bet = 100;
    public AudioClip SpinSound;

    private AudioSource m_Audio;
    private int m_Credits;
    private bool m_IsTournamentActive;
    private int m_WinSum;
    private bool m_IsBonusGameActive;
    private int m_BonusIconType = -1;
    private int m_BonusSpinCount;
    private int m_TournamentBet;

    void Start()
    {
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = DisplayAspect;
        m_Audio = GetComponent<AudioSource>();
        m_Credits = ObscuredPrefs.GetInt("Credits");
        CreditsText.text = UserManager.Instance.FormatCredits(m_Credits);
        MenuInfo.Init(this);
        MenuInfo.gameObject.SetActive(false);

        CCurrentTournamentData Data = UserManager.Instance.GetCurrentTournamentData();
        m_IsTournamentActive = ObscuredPrefs.GetBool("IsTournamentActive", false) && Data != null;
        if (!m_IsTournamentActive)
        {
            return;
        }
        TournamentGame.Init(this);
        m_TournamentBet = Data.m_Bet;
        if (string.IsNullOrEmpty(Data.m_ID))
        {
            TournamentGame.LoadPlayerStates(null, 0, UserManager.Instance.GetTournamentSpinCount(), UserManager.Instance.GetTournamentTime());
        }
        else
        {
            TournamentGame.LoadPlayerStates(Data.m_ID, Data.m_Score, Data.m_SpinCount, Data.m_TimeLeft);
            m_WinSum = Data.m_WinSum;
            m_IsBonusGameActive = Data.m_IsBonusGameActive;
            m_BonusIconType = Data.m_BonusIconType;
            m_BonusSpinCount = Data.m_BonusSpinCount;
        }
        TournamentGame.StartGame();
    }

    public void SpinButtonPressed()
    {
        if (m_IsTournamentActive)
        {
            if (!TournamentGame.CanContinueGame())
            {
                return;
            }
            m_Audio.PlayOneShot(SpinSound);
            TournamentGame.Spin();
            int TournamentWin = DrawWin(m_TournamentBet);
            m_WinSum += TournamentWin;
            TournamentGame.SetWin(TournamentWin);
            TournamentGame.AddScore(TournamentWin);
            if (m_IsBonusGameActive && --m_BonusSpinCount <= 0)
            {
                m_IsBonusGameActive = false;
            }
            if (!TournamentGame.CanContinueGame())
            {
                OnTournamentTimeFinished();
            }
            return;
        }
        if (m_Credits < Bet)
        {
            MenuInfo.ShowGameOverMenu();
            return;
        }
        m_Audio.PlayOneShot(SpinSound);
        m_Credits += DrawWin(Bet) - Bet;
        CreditsText.text = UserManager.Instance.FormatCredits(m_Credits);
        UserManager.Instance.SaveUserStates(m_Credits);
    }

    /// <summary>
    /// Stand-in for the reels: one spin in three wins one to five bets.
    /// </summary>
    private int DrawWin(int _Bet)
    {
        return Random.Range(0, 3) == 0 ? _Bet * Random.Range(1, 6) : 0;
    }

    public void InfoButtonPressed()
    {
        MenuInfo.ShowInfoMenu();
    }

    public bool IsBonusGameActive()
    {
        return m_IsBonusGameActive;
    }

    public void OnTournamentTimeFinished()
    {
        TournamentGame.GameOver();
        m_IsTournamentActive = false;
        ObscuredPrefs.SetBool("IsTournamentActive", false);
        ObscuredPrefs.Save();
        MenuInfo.ShowTournamentOverMenu(TournamentGame.GetScore());
    }

    public void SavePlayerStates()
    {
        TournamentGame.SavePlayerStates(m_WinSum, m_IsBonusGameActive, m_BonusIconType, m_BonusSpinCount);
    }

    public void ExitToLobby()
    {
        Exit("Lobby");
    }

    public void ExitToFreeCredits()
    {
        Exit("Lobby");
    }

    public void ExitToTournaments()
    {
        Exit("TournamentsMenu");
    }

    private void Exit(string _SceneName)
    {
        if (m_IsTournamentActive)
        {
            SavePlayerStates();
        }
        else
        {
            UserManager.Instance.SaveUserStates(m_Credits);
        }
        ObscuredPrefs.SetBool("IsTournamentActive", false);
        ObscuredPrefs.Save();
        SceneManager.LoadScene(_SceneName);
    }
}

/*
 * One tournament entry plank: shows the tournament's name, entry cost and prize pool and keeps
 * the player's saved match for that entry cost. Play stores it as the current tournament and
 * opens its info screen, or goes straight back into a match in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class CTournamentButton : MonoBehaviour
{
    public Text NameText;
    public Text EntryCostText;
    public Text PrizePoolText;

    private TournamentControllerScript m_Controller;
    private string m_Type;
    private int m_EntryCost;
    private CCurrentTournamentData m_Data;

    public void Init(
        TournamentControllerScript _Controller,
        string _ID,
        string _Type,
        int _Bet,
        bool _Active,
        int _SpinCount,
        float _TimeLeft,
        int _Score,
        int _WinSum,
        bool _IsBonusGameActive,
        int _BonusIconType,
        int _BonusSpinCount,
        int _EntryCost,
        int _Credits,
        string _Name,
        string _Description,
        int _PrizePool,
        int _PositionOffsetY,
        RectTransform _ParentPage)
    {
        m_Controller = _Controller;
        m_Type = _Type;
        m_EntryCost = _EntryCost;
        m_Data = new CCurrentTournamentData(_ID, _Type, _Bet, _SpinCount, (int)_TimeLeft, _Score, _WinSum, _IsBonusGameActive, _BonusIconType, _BonusSpinCount);

        NameText.text = _Name;
        EntryCostText.text = UserManager.Instance.FormatCredits(_EntryCost);
        PrizePoolText.text = UserManager.Instance.FormatCredits(_PrizePool);
        gameObject.SetActive(_Active);

        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        transform.localScale = new Vector3(1f, 1f, 1f);
        transform.localPosition = new Vector3(0f, -_PositionOffsetY, 0f);
    }

    public void OnPlayButtonClick()
    {
        UserManager.Instance.SetCurrentTournament(m_Type, m_EntryCost, m_Data);
        if (string.IsNullOrEmpty(m_Data.m_ID))
        {
            SceneManager.LoadScene("TournamentInfo");
            return;
        }
        // A match in progress goes back into the slot without paying again.
        ObscuredPrefs.SetBool("IsTournamentActive", true);
        ObscuredPrefs.Save();
        SceneManager.LoadScene("LoadingAssetBundleScene");
    }

    public void OnInfoButtonClick()
    {
        UserManager.Instance.SetCurrentTournament(m_Type, m_EntryCost, m_Data);
        if (m_Controller)
        {
            m_Controller.InfoButtonPressed();
        }
    }
}

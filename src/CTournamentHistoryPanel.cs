/*
 * One history row shows a match's name, date and place, plus either its prize, a countdown or a
 * take button, and hands prize taking and refreshes to its owner. A row created by the history
 * screen reports there; otherwise it uses the menu controller passed in. While pending time
 * remains it counts down each frame and, on reaching zero, asks the owner to reload the history
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GameSparks;
using GameSparks.Core;
using GameSparks.Api;
using GameSparks.Api.Events;
using GameSparks.Api.Requests;
using GameSparks.Api.Messages;
using GameSparksPrivate;

public class CTournamentHistoryPanel : MonoBehaviour
{
    public Text NmeText;
    public Text DateText;
    public Text PlaceText;
    public Text PrizeText;
    public Button TakeButton;

    private float m_PendingTime;
    private TournamentHistoryControllerScript m_ParentMenu;
    private CTournamentHistory m_HistoryScreen;
    private string m_ID;
    private int m_Prize;
    private int m_Place;

    /// <summary>
    /// A place or prize of -1 shows "Pending" or the countdown instead. The row is parented to the
    /// page and placed 70 units below its offset, e.g. offset 80 puts it at y = -150.
    /// </summary>
    public void Init(
        string _Name,
        int _PendingTime,
        string _Date,
        int _Place,
        int _Prize,
        int _PositionOffsetY,
        bool _ShowTakeButton,
        string _ID,
        RectTransform _ParentPage,
        TournamentHistoryControllerScript _ParentMenu,
        CTournamentHistory _HistoryScreen = null)
    {
        m_ParentMenu = _ParentMenu;
        m_HistoryScreen = _HistoryScreen;

        m_PendingTime = _PendingTime;
        m_ID = _ID;
        m_Prize = _Prize;
        m_Place = _Place;
        NmeText.text = _Name;
        DateText.text = _Date;

        PlaceText.text = _Place != -1 ? _Place.ToString() : "Pending";
        PrizeText.text = _Prize != -1 ? _Prize.ToString() : GetTimeText(_PendingTime);

        gameObject.GetComponent<Transform>().SetParent(_ParentPage);
        transform.localScale = new Vector3(1, 1, 1);
        transform.localPosition = new Vector3(0, -_PositionOffsetY - 70, 0);

        TakeButton.gameObject.SetActive(_ShowTakeButton);
        PrizeText.gameObject.SetActive(!_ShowTakeButton);
    }

    /// <summary>
    /// Stops once time reaches zero, so the reload happens on a single frame.
    /// </summary>
    void Update()
    {
        if (m_PendingTime <= 0)
        {
            return;
        }
        m_PendingTime -= Time.deltaTime;
        if (m_PendingTime >= 0)
        {
            PrizeText.text = GetTimeText(m_PendingTime);
        } 
        if (m_PendingTime <= 0)
        {
            if (m_HistoryScreen)
            {
                m_HistoryScreen.UpdateHistory();
            }
            else
            {
                m_ParentMenu.UpdateHistory();
            }
        }
    }

    /// <summary>
    /// The row switches to showing the prize right away, without waiting for the server reply.
    /// </summary>
    public void OnTakePrizeButtonClick()
    {
        if (m_HistoryScreen)
        {
            m_HistoryScreen.TakePrize(m_ID, m_Prize, m_Place);
        }
        else
        {
            m_ParentMenu.MenuController.PlaySoundButtonClick();
            m_ParentMenu.TakePrize(m_ID, m_Prize, m_Place);
        }
        TakeButton.gameObject.SetActive(false);
        PrizeText.gameObject.SetActive(true);
    }

    private string GetTimeText(float _Time)
    {
        string minutes = Mathf.Floor(_Time / 60).ToString("00");
        string seconds = Mathf.Floor(_Time % 60).ToString("00");

        return minutes + ":" + seconds;
    }
}

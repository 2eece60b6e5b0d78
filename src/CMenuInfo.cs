/*
 * Info panel of a slot machine: a pay table view that slides in from above, pages sideways and
 * slides out, plus game-over and tournament-over panels shown in its place. Init must be called
 * first, since it caches the content container and audio source every other method uses. Show and
 * hide set a target and a mode; Update eases the container toward the target each frame and, once
 * close enough, snaps to it and runs OnShowed or OnHided. The menu buttons forward to the slot
 * machine's exit methods.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CMenuInfo: MonoBehaviour
{
    public ScrollRect ScrollRect;
    public float ScrollSpeed = 50.0f;
    public CPayTableInfo PayTableInfo;
    public Button CloseButton;
    public Button NextButton;
    public GameObject GameOverMenuPanel;
    public GameObject TournamentOverImage;

    public AudioClip InfoClose;
    public AudioClip InfoNext;

    private RectTransform m_Container;
    /// <summary>
    /// ST_INVALID means no slide is running and Update does nothing.
    /// </summary>
    private EScrollType m_ScrollType = EScrollType.ST_INVALID;
    private Vector2 m_ScrollTo = new Vector2(0f, 0f);
    /// <summary>
    /// Width of one page; page n sits at x = -1006 × n.
    /// </summary>
    private float PageWidth = 1006f;
    private int m_CurrentPageIndex;
    public int InfoPagesCount = 3;
    private int GameOverPageIndex = 3;
    private int TournamentOverPageIndex = 4;
    /// <summary>
    /// Compared with the squared distance, so 0.25 means within 0.5 units.
    /// </summary>
    private float m_MinScrollOffset = 0.25f;
    private CSlotMachineBase m_SlotMachine;
    private AudioSource m_Audio;
    public TextMeshProUGUI TournamentsScoreText;

    enum EScrollType
    {
        ST_INVALID = 0,
        ST_SHOW = 1,
        ST_HIDE = 2
    };

    private void Update()
    {
        if (m_ScrollType == EScrollType.ST_INVALID)
        {
            return;
        }

        // The factor is capped at 1: at speed 50 and a 0.016 s frame it moves 80% of the remaining
        // distance, and frames of 0.02 s or more jump straight to the target.
        m_Container.anchoredPosition = Vector2.Lerp(
            m_Container.anchoredPosition,
            m_ScrollTo,
            Mathf.Min(ScrollSpeed * Time.deltaTime, 1.0f)
        );

        if (Vector2.SqrMagnitude(m_Container.anchoredPosition - m_ScrollTo) < m_MinScrollOffset)
        {
            m_Container.anchoredPosition = m_ScrollTo;

            if (m_ScrollType == EScrollType.ST_SHOW)
            {
                OnShowed();
            }
            else if (m_ScrollType == EScrollType.ST_HIDE)
            {
                OnHided();
            }

            m_ScrollType = EScrollType.ST_INVALID;
        }
    }

    public void Init(CSlotMachineBase _SlotMachine)
    {
        m_SlotMachine = _SlotMachine;
        m_Container = ScrollRect.content;
        m_Audio = GetComponent<AudioSource>();
    }

    public CPayTableInfo GetPayTableInfo()
    {
        return PayTableInfo;
    }

    public void OnNextButtonClick()
    {
        // Wraps around: with 3 pages, Next on index 2 goes back to 0; the jump is immediate, not
        // eased.
        m_CurrentPageIndex = (m_CurrentPageIndex + 1) % InfoPagesCount;
        m_Container.anchoredPosition = new Vector2(-PageWidth * m_CurrentPageIndex, m_Container.anchoredPosition.y);
        m_Audio.PlayOneShot(InfoNext);
    }

    public void OnMenuButtonClick()
    {
        m_SlotMachine.ExitToLobby();
    }

    public void OnGetMoreCreditsButtonClick()
    {
        m_SlotMachine.ExitToFreeCredits();
    }
    public void OnTournamentsButtonClick()
    {
        m_SlotMachine.ExitToTournaments();
    }

    public void ShowInfoMenu()
    {
        // Starts at y 562, the same position HideMenu slides to, so ShowMenu slides it down to 0.
        m_Container.anchoredPosition = new Vector2(m_Container.anchoredPosition.x, 562f);
        SetButtonsActive(true);
        // Next stays disabled until the slide finishes and OnShowed enables it.
        SetButtonsInteractable(false);
        ShowMenu();
    }
    public void ShowGameOverMenu()
    {
        this.gameObject.SetActive(true);
        ScrollRect.gameObject.SetActive(false);
        GameOverMenuPanel.SetActive(true);
        SetButtonsActive(false);
        GameOverMenuPanel.GetComponent<Animator>().SetTrigger("ShowPanel");

    }
    public void ShowTournamentOverMenu(int _Score)
    {
        this.gameObject.SetActive(true);
        ScrollRect.gameObject.SetActive(false);
        TournamentOverImage.SetActive(true);
        SetButtonsActive(false);
        TournamentsScoreText.text = _Score.ToString();
        TournamentOverImage.GetComponent<Animator>().SetTrigger("ShowPanel");

    }
    public void HideMenu()
    {
        // Ignored while any clip on this source still plays, so close taps during a sound do
        // nothing.
        if (m_Audio.isPlaying)
        {
            return;
        }
        SetButtonsActive(false);
        m_ScrollType = EScrollType.ST_HIDE;
        m_ScrollTo = new Vector2(
            m_Container.anchoredPosition.x,
            562
        ); 
        m_Audio.PlayOneShot(InfoClose);
    }

    private void ShowMenu()
    {
        gameObject.SetActive(true);
        m_ScrollType = EScrollType.ST_SHOW;
        m_ScrollTo = new Vector2(
            m_Container.anchoredPosition.x,
            0f
        );
    }

    private void SetButtonsActive(bool _IsActive)
    {
        CloseButton.gameObject.SetActive(_IsActive);
        NextButton.gameObject.SetActive(_IsActive);
    }

    private void SetButtonsInteractable(bool _IsInteractable)
    {
        NextButton.interactable = _IsInteractable;
    }

    private void OnShowed()
    {
        SetButtonsInteractable(true);
    }

    private void OnHided()
    {
        // Deactivating the object after the slide out also stops Update.
        gameObject.SetActive(false);
    }
}

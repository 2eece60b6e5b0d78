/*
 * Lobby screen: on start it logs an analytics event, keeps the screen awake, sets the camera
 * aspect, refreshes the tournament badge and loads a StartApp ad. ExitGame logs an exit event,
 * shows the ad and then quits QuitTimeout seconds later rather than at once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;

public class CLobby : MonoBehaviour
{
    public bool RequiredInternet = false;
    public MenuControllerScript MenuController;
    public Canvas CanvasLoader;
    public Canvas CanvasBase;

    [SerializeField]
    public GameObject LockScreenPanel;

    public AudioClip ButtonClick;
    public GoogleAnalyticsV3 GoogleAnalytic;

    public Image TornamentNotification;
    public Text TornamentNotificationText;

    public Image FreeCreditsNotification;
    public Text FreeCreditsNotificationText;

    private bool m_IsApplicationExiting = false;
    public LoginManager m_LoginManager;
    public Text DebugText;

    private bool m_NeedLoadTournamentHistory = false;

    /// <summary>
    /// Seconds between asking for the exit ad and quitting.
    /// </summary>
    private float QuitTimeout = 0.3f;
    [HideInInspector]
    public bool m_CanShowStartAppAds = true;

    void Start()
    {
        UserManager.Instance.CheckInternetConnection();
        if (RequiredInternet && !UserManager.Instance.InternetExists)
        {
            SceneManager.LoadScene("InetNotAvaible");
            return;
        }
        GoogleAnalytic.LogEvent(Application.productName, "MainMenu", "Start", 1);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;
        UpdateNotification();
        LoadStartApp();
    }

    public void ExitGame()
    {
        GoogleAnalytic.LogEvent(Application.productName, "MainMenu", "Exit", 1);
        m_IsApplicationExiting = true;
        ShowStartApp();

        StartCoroutine(DelayAction(QuitTimeout, () => {
            Application.Quit();
        }));

    }

    private void LoadStartApp()
    {
        StartApp.StartAppWrapper.loadAd();
        StartApp.StartAppWrapper.init();
    }


    private void ShowStartApp()
    {
        StartApp.StartAppWrapper.showAd();
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    //Tournamnets notifications
    public void UpdateNotification()
    {
        // The count arrives through a callback; zero hides the badge, and any other value shows it
        // with the number.
        UserManager.Instance.GetTornamentNotificationsCount ((NotificationsCount) =>
        {
            if (NotificationsCount == 0)
            {
                TornamentNotification.gameObject.SetActive(false);
                return;
            }

            TornamentNotification.gameObject.SetActive(true);
            TornamentNotificationText.text = NotificationsCount.ToString();

            m_NeedLoadTournamentHistory = true;
        });
    }
}

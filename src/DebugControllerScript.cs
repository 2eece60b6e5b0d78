/*
 * Start tilts the curved UI and moves the camera according to UserManager.UISettingsIndex. The
 * buttons show each ad format through ZalsaNia.Ads and log their callbacks. ScreenButtonPressed
 * stores a new index and reloads Lobby, which applies the new layout. Add1MCredits goes through
 * the menu controller passed to DebugControllerInit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CurvedUI;
using ZalsaNia;
using AudienceNetwork;

public class DebugControllerScript : MonoBehaviour
{
    [HideInInspector]
    public MenuControllerScript MenuController;

    public Text DebugText;

    public CurvedUISettings UISettings;
    public Camera MainCamera;
    public Canvas MainCanvas;

    private InterstitialAd m_FacebookAds;

    void Start()
    {
        // Indexes 1 to 7 step the angle down from 60 by 10 to 10, then to 1, and move the camera
        // closer each step; for example, 3 gives 40 degrees at z -2.46. Any other index leaves
        // both untouched.
        if (UserManager.Instance.UISettingsIndex == 1)
        {
            UISettings.SetUIAngle(60);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.57f);
        }
        if (UserManager.Instance.UISettingsIndex == 2)
        {
            UISettings.SetUIAngle(50);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.51f);
        }
        if (UserManager.Instance.UISettingsIndex == 3)
        {
            UISettings.SetUIAngle(40);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.46f);
        }
        if (UserManager.Instance.UISettingsIndex == 4)
        {
            UISettings.SetUIAngle(30);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.395f);
        }
        if (UserManager.Instance.UISettingsIndex == 5)
        {
            UISettings.SetUIAngle(20);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.33f);
        }
        if (UserManager.Instance.UISettingsIndex == 6)
        {
            UISettings.SetUIAngle(10);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.24f);
        }
        if (UserManager.Instance.UISettingsIndex == 7)
        {
            UISettings.SetUIAngle(1);
            MainCamera.transform.localPosition = new Vector3(0, 0, -2.17f);
        }
    }

    public void DebugControllerInit(MenuControllerScript Delegate)
    {
        MenuController = Delegate;
    }

    public void ButtonLinkPressed()
    {
        ZalsaNia.Ads.Instance.DebugUiText = DebugText;
    }

    public void ButtonShowInterstitialPressed()
    {
        ZalsaNia.Ads.Instance.Interstitial.Show();
    }

    public void ButtonShowBannerPressed()
    {
        ZalsaNia.Ads.Instance.Banner.Show();
    }

    public void ButtonShowVideoPressed()
    {
        ZalsaNia.Ads.Instance.RewardedVideo.Show((bool Value) =>
        {
            ZalsaNia.Ads.Log("ShowVideo CALLBACK", "Value=" + Value.ToString());
        });
    }

    public void ButtonShowOfferPressed()
    {
        ZalsaNia.Ads.Instance.OfferWall.Show();
    }

    public void ButtonRewardDetectionPressed()
    {
        ZalsaNia.Ads.Instance.Rewards.StartRewardDetection((double Value) =>
        {
            ZalsaNia.Ads.Log("RewardDetection CALLBACK", "Value=" + Value.ToString());
        });
    }

    public void ScreenButtonPressed(int Index)
    {
        // The index is stored before the reload, so it is already set when the next scene starts.
        UserManager.Instance.UISettingsIndex = Index;
        SceneManager.LoadScene("Lobby");
    }

    public void Add1MCredits()
    {
        // MenuController is set only by DebugControllerInit, which must run before this.
        MenuController.AddCredits(1000000, true, true);
    }
}

// Plain stand-ins for the outside SDKs that a run can't have here: the social sign-in SDK
// (Facebook.Unity), the ad SDKs (ZalsaNia.Ads, StartApp, AudienceNetwork), analytics
// (GoogleAnalyticsV3) and the curved canvas (CurvedUI). Each logs what it is asked; the sign-in
// state comes from settings the host sets; a rewarded video answers false.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Facebook.Unity
{
  public delegate void InitDelegate();

  public static class FB
  {
    /// <summary>Settings: the signed-in social user, or none.</summary>
    public static string StandInUserId;
    public static string StandInToken;

    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn { get { return IsInitialized && !string.IsNullOrEmpty(StandInUserId); } }

    public static void Init(InitDelegate _OnInit)
    {
      Debug.Log("FB.Init");
      IsInitialized = true;
      Engine.Later(() => _OnInit());
    }
  }

  public class AccessToken
  {
    public string TokenString;
    public string UserId;
    public static AccessToken CurrentAccessToken
    {
      get { return FB.IsLoggedIn ? new AccessToken { TokenString = FB.StandInToken, UserId = FB.StandInUserId } : null; }
    }
  }
}

namespace ZalsaNia
{
  public class Ads
  {
    public class Placement
    {
      readonly string m_Name;
      public Placement(string _Name) { m_Name = _Name; }
      public void Show() { Log(m_Name, "Show"); }
      public void Show(Action<bool> _Callback) { Log(m_Name, "Show"); _Callback(false); }
      public void StartRewardDetection(Action<double> _Callback) { Log(m_Name, "StartRewardDetection"); }
    }

    public static Ads Instance = new Ads();
    public bool NeedShowInterstition;
    public Text DebugUiText;
    public Placement Interstitial = new Placement("Interstitial");
    public Placement Banner = new Placement("Banner");
    public Placement RewardedVideo = new Placement("RewardedVideo");
    public Placement OfferWall = new Placement("OfferWall");
    public Placement Rewards = new Placement("Rewards");

    public static void Log(string _Tag, string _Message)
    {
      Debug.Log("Ads " + _Tag + ": " + _Message);
      if (Instance.DebugUiText) Instance.DebugUiText.text = _Tag + ": " + _Message;
    }
  }
}

namespace StartApp
{
  public static class StartAppWrapper
  {
    public static void init() { Debug.Log("StartApp init"); }
    public static void loadAd() { Debug.Log("StartApp loadAd"); }
    public static void showAd() { Debug.Log("StartApp showAd"); }
  }
}

namespace AudienceNetwork
{
  public class InterstitialAd { }
}

namespace CurvedUI
{
  public class CurvedUISettings : MonoBehaviour
  {
    public int Angle = 90;
    public void SetUIAngle(int _Angle) { Angle = _Angle; Debug.Log("CurvedUI angle " + _Angle); }
  }
}

public class GoogleAnalyticsV3 : MonoBehaviour
{
  public void LogEvent(string _Category, string _Action, string _Label, long _Value)
  {
    Debug.Log("Analytics event: " + _Category + " " + _Action + " " + _Label + " " + _Value);
  }
}

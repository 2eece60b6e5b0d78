/*
 * Boot screen: it fixes the frame rate and sleep settings, sets the anti-cheat key, seeds credits
 * on first launch, and then picks an online or an offline path. With internet, Update waits at
 * least MinTimeoutDelayGameSpark seconds, then either connects once GameSparks is available or
 * gives up after TimeoutDelayGameSpark more seconds. Connecting tries the social login first and
 * falls back to guest authorization. Init records the result and, when logged in, copies the
 * "pack_slots" server property into obscured prefs. Every path ends by loading the Lobby scene.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using GameSparks;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using CodeStage.AntiCheat.ObscuredTypes;

using UnityEngine.SceneManagement;

public class CLoading: MonoBehaviour
{
    public LoginManager m_LoginManager;
    /// <summary>
    /// Seconds to wait for GameSparks, counted only after the minimum delay has passed.
    /// </summary>
    public float TimeoutDelayGameSpark = 20;
    /// <summary>
    /// Minimum seconds before any connect attempt, even if GameSparks is already available.
    /// </summary>
    public float MinTimeoutDelayGameSpark = 2;

    private float MinCurrentTimeoutDelayGameSpark;
    private float CurrentTimeoutDelayGameSpark;
    /// <summary>
    /// Gate for the polling in Update; set only when internet exists and cleared as soon as a path
    /// is chosen, so StartConnect or Init(false) runs once.
    /// </summary>
    private bool RunTimeoutDelayGameSpark = false;
    
    [SerializeField]
    public GameObject LockScreenPanel;

    public int DefaultCredits = 1000;


    private void Start()
    {
        RunTimeoutDelayGameSpark = false;
        QualitySettings.vSyncCount = 0;
        // The frame-rate target only takes effect with vSync off, which the line above ensures.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Set before the first ObscuredPrefs read or write below, since stored values are encoded
        // with this key.
        ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;

        GameObject.Find("MainCamera").GetComponent<Camera>().aspect = CSlotMachineBase.DisplayAspect;

        Debug.Log("DEFAULT CREDITS");
        // Credits are seeded only on first launch; an existing balance is never overwritten.
        if (!ObscuredPrefs.HasKey("Credits"))
        {
            ObscuredPrefs.SetInt("Credits", DefaultCredits);
            ObscuredPrefs.Save();
            Debug.Log("SAVE DEFAULT CREDITS: " + DefaultCredits);
        }
        else
        {
            Debug.Log("Key Credits exists:"+ ObscuredPrefs.GetInt("Credits"));
        }

        StartLoading();
    }

    private void StartLoading()
    {



        ShowWaitingPanel();

    
        // InternetExists is read right after this check, and its value at that moment decides the
        // path.
        UserManager.Instance.CheckInternetConnection();

        if (UserManager.Instance.InternetExists)
        {

            RunTimeoutDelayGameSpark = true;

        }
        else
        {
            // Offline path: no connection attempt, the lobby loads as logged out.
            Init(false);
        }
        
    }

    //Если Индикатор не работает, Указываем тайм-аут после которого начинаем АВТОРИЗОВАТЬ 
    private void Update()
    {
        if (RunTimeoutDelayGameSpark)
        {
            // With the defaults 2 and 20: if GameSparks is available at 0.5 s, StartConnect runs
            // at 2 s; if it never comes up, Init(false) runs after about 22 s.
            MinCurrentTimeoutDelayGameSpark += Time.deltaTime;

            if (MinCurrentTimeoutDelayGameSpark >= MinTimeoutDelayGameSpark)
            {
                if (GS.Available)
                {

                    
                    RunTimeoutDelayGameSpark = false;
                    StartConnect();
                }
                else
                {
                    CurrentTimeoutDelayGameSpark += Time.deltaTime;

                    if (CurrentTimeoutDelayGameSpark > TimeoutDelayGameSpark)
                    {

                        RunTimeoutDelayGameSpark = false;

                        Debug.Log("start by timeout " + TimeoutDelayGameSpark);

                        Init(false);
                    }
                }
            }
        }
    }

    private void StartConnect()
    {
        // Stored flag from an earlier social login, passed on to CallFBInit.
        bool isFBLoged = ObscuredPrefs.GetBool("FacebookLoged",false);
        Debug.Log("FacebookLoged=" + isFBLoged);
        m_LoginManager.CallFBInit((IsFBLoggedIn)=> {

            if (IsFBLoggedIn)
            {
                Init(IsFBLoggedIn);
            }
            else
            {
                // Guest fallback; its result alone decides the logged-in state.
                m_LoginManager.GuestAutorization((IsGuestLoggedIn) =>
                {
                    Init(IsGuestLoggedIn);
                });
            }
        },isFBLoged);
    }

    private void ShowWaitingPanel()
    {
        LockScreenPanel.SetActive(true);
    }

    public void Init(bool _IsInternetAvaible)
    {
        // The flag is the login outcome, not only whether internet exists.
        UserManager.Instance.SetLoggedIn(_IsInternetAvaible);

        if (_IsInternetAvaible)
        {


            // The lobby loads whether parsing succeeded or not; failure only skips
            // LoadAndroidFile.
            SetServerProperties((IsGameSparkParseOK) =>
            {
                if (IsGameSparkParseOK)
                {
                    //Android File
                    LoadAndroidFile();
                }

                SceneManager.LoadScene("Lobby");
            });
        }
        else
        { 
            SceneManager.LoadScene("Lobby");
        }
    }
    //GameSpark->

    public void SetServerProperties(Action<bool> _Callback)
    {
        // Fails at once, without sending a request, when GameSparks is not ready.
        if (!GS.Available)
        {
            _Callback(false);
            return;
        }

        new GetPropertyRequest()
            .SetPropertyShortCode("pack_slots")
            .Send((GetPropertyResponse PropertyResponse) =>
            {
                // On error nothing is written, so prefs keep the values saved earlier.
                if (PropertyResponse.HasErrors)
                {
                    _Callback(false);
                    return;
                }

                GSData properties = PropertyResponse.Property;

                // Each top-level setting is copied only when present; missing keys leave earlier
                // values in place.
                if (properties.ContainsKey("RequiredMinVersion"))
                {
                    ObscuredPrefs.SetString("RequiredMinVersion", properties.GetString("RequiredMinVersion"));
                }

                if (properties.ContainsKey("RecommendedMinVersion"))
                {
                    ObscuredPrefs.SetString("RecommendedMinVersion", properties.GetString("RecommendedMinVersion"));
                }

                if (properties.ContainsKey("AdsBannerChangePeriod"))
                {
                    // Stored under a local name that differs from the server key; readers must use
                    // "BannerVerboseRefresh".
                    ObscuredPrefs.SetInt("BannerVerboseRefresh", (int)properties.GetInt("AdsBannerChangePeriod"));
                }

                if (properties.ContainsKey("AdsBonusVideoRewardCredits"))
                {
                    ObscuredPrefs.SetInt("AdsBonusVideoRewardCredits", (int)properties.GetInt("AdsBonusVideoRewardCredits"));
                }

                //AndroidUpdateUrl
                if (properties.ContainsKey("slot_update_url"))
                {
                    ObscuredPrefs.SetString("SlotUpdateUrl", properties.GetString("slot_update_url"));
                }

                if (properties.ContainsKey("image_update_recommended_url"))
                {
                    ObscuredPrefs.SetString("ImageUpdateRecommendedUrl", properties.GetString("image_update_recommended_url"));
                }

                if (properties.ContainsKey("image_update_required_url"))
                {
                    ObscuredPrefs.SetString("ImageUpdateRequiredUrl", properties.GetString("image_update_required_url"));
                }

                if (properties.ContainsKey("text_update_recommended"))
                {
                    ObscuredPrefs.SetString("UpdateRecommendedText", properties.GetString("text_update_recommended"));
                }

                if (properties.ContainsKey("text_update_required"))
                {
                    ObscuredPrefs.SetString("UpdateRequiredText", properties.GetString("text_update_required"));
                }


                // Every nested GSData value is treated as one slot's config; values of other types
                // are skipped.
                foreach (KeyValuePair<string, object> entry in properties.BaseData)
                {
                    if (entry.Value.GetType() == typeof(GSData))
                    {
                        // Defaults used when a slot config leaves out a field.
                        string SceneName = string.Empty;
                        int MaxLines = 15;
                        int SpinRandMin = 10;
                        int SpinRandMax = 15;
                        int ChanceScatterInBonus = 5;
                        bool ShowReal = false;
                        
                        GSData Data = (GSData)entry.Value;

                        //Local Save
                        if (Data.ContainsKey("SceneName"))
                        {
                            if (Data.ContainsKey("SceneName"))
                            {
                                SceneName = Data.GetString("SceneName");
                            }
                            if (Data.ContainsKey("MaxLines"))
                            {
                                MaxLines = (int)Data.GetInt("MaxLines");
                            }
                            if (Data.ContainsKey("SpinRandMin"))
                            {
                                SpinRandMin = (int)Data.GetInt("SpinRandMin");
                            }
                            if (Data.ContainsKey("SpinRandMax"))
                            {
                                SpinRandMax = (int)Data.GetInt("SpinRandMax");
                            }
                            if (Data.ContainsKey("ChanceScatterInBonus"))
                            {
                                ChanceScatterInBonus = (int)Data.GetInt("ChanceScatterInBonus");
                            }
                            if (Data.ContainsKey("ShowReal"))
                            {
                                ShowReal = (bool)Data.GetBoolean("ShowReal");
                            }

                            // Only the config whose SceneName matches this build's slot scene is
                            // saved; if several match, the last one iterated wins, and if none
                            // match, the slot prefs stay untouched.
                            if (UserManager.Instance.SlotSceneName == SceneName)
                            {
                                ObscuredPrefs.SetInt("MaxLines", MaxLines);
                                ObscuredPrefs.SetInt("SpinRandMin", SpinRandMin);
                                ObscuredPrefs.SetInt("SpinRandMax", SpinRandMax);
                                ObscuredPrefs.SetInt("ChanceScatterInBonus", ChanceScatterInBonus);
                                ObscuredPrefs.SetBool("ShowReal", ShowReal);
                            }
                        }
                    }
                }
                // One Save after all writes, so the whole property set is stored together.
                ObscuredPrefs.Save();

                _Callback(true);

                return;
            }
        );
    }

    private void LoadAndroidFile()
    {
    }

    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }
}

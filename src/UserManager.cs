/*
 * The player's data kept across scenes: made on first use and never unloaded. It holds who is
 * signed in (set by LoginManager), the settings that CLoading copied from the server into prefs,
 * avatars, the tournament settings and data of the "Tournaments" property, and the tournament a
 * plank chose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Core;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Every scene reaches this one object through Instance, so what one scene sets, such as the chosen
/// tournament, is read in the next.
/// </summary>
public class UserManager : MonoBehaviour
{
    /// <summary>
    /// Avatar address: {0} is the social id and {1} the size in pixels. A setting, pointed at
    /// this machine.
    /// </summary>
    public static string AvatarUrl = "http://localhost/avatars/{0}.png?size={1}";

    private static UserManager m_Instance;

    public string SlotSceneName;
    public int MinBetAvaibleSlot;
    public bool InternetExists;
    public bool UserIsLock;
    public int UISettingsIndex;
    public bool UpdateMessageShowed;

    /// <summary>
    /// Changed only by SetLoggedIn; SetUserData leaves it as it is.
    /// </summary>
    private bool m_IsLoggedIn;
    /// <summary>
    /// Empty, not null, before sign-in; a guest's m_FBId also stays empty after SetUserData.
    /// </summary>
    private string m_ID = string.Empty;
    private string m_Name = string.Empty;
    private string m_FBId = string.Empty;

    /// <summary>
    /// Zero until set; a new match in CSlotMachineBase.Start takes its spin count and time from the
    /// first two.
    /// </summary>
    private int m_TournamentSpinCount;
    private int m_TournamentTime;
    private int m_TournamentConnectTime;
    private int m_TournamentGroupID;
    private Dictionary<string, CTournamentData> m_TournamentsData = new Dictionary<string, CTournamentData>();

    /// <summary>
    /// Null until a plank calls SetCurrentTournament; CSlotMachineBase.Start treats null data as no
    /// tournament.
    /// </summary>
    private string m_CurrentTournamentType;
    private int m_CurrentTournamentEntryCost;
    private CCurrentTournamentData m_CurrentTournamentData;

    public static UserManager Instance
    {
        get
        {
            // Unity's bool test is also false for a destroyed object, so a destroyed instance is
            // replaced by a new, empty one.
            if (!m_Instance)
            {
                GameObject Holder = new GameObject("UserManager");
                // Keeps the holder, and its data, through SceneManager.LoadScene.
                DontDestroyOnLoad(Holder);
                m_Instance = Holder.AddComponent<UserManager>();
            }
            return m_Instance;
        }
    }

    // Written by CLoading.SetServerProperties; empty or false until a server copied them.
    public string RequiredMinVersion { get { return ObscuredPrefs.GetString("RequiredMinVersion"); } }
    public string RecommendedMinVersion { get { return ObscuredPrefs.GetString("RecommendedMinVersion"); } }
    public string SlotUpdateUrl { get { return ObscuredPrefs.GetString("SlotUpdateUrl"); } }
    public string ImageUpdateRecommendedUrl { get { return ObscuredPrefs.GetString("ImageUpdateRecommendedUrl"); } }
    public string ImageUpdateRequiredUrl { get { return ObscuredPrefs.GetString("ImageUpdateRequiredUrl"); } }
    public string UpdateRecommendedText { get { return ObscuredPrefs.GetString("UpdateRecommendedText"); } }
    public string UpdateRequiredText { get { return ObscuredPrefs.GetString("UpdateRequiredText"); } }
    /// <summary>
    /// Reads the key "ShowReal"; false when that key was never written.
    /// </summary>
    public bool ShowRealScene { get { return ObscuredPrefs.GetBool("ShowReal", false); } }

    public void CheckInternetConnection()
    {
        // Host.Start sets the reachability from --offline; InternetExists keeps its old value
        // until this runs again.
        InternetExists = Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void SetLoggedIn(bool _IsLoggedIn)
    {
        m_IsLoggedIn = _IsLoggedIn;
    }

    public bool IsFBLoggedIn()
    {
        return m_IsLoggedIn;
    }

    /// <summary>
    /// _FBId is empty for a guest.
    /// </summary>
    public void SetUserData(string _ID, string _Name, string _FBId)
    {
        m_ID = _ID;
        m_Name = _Name;
        m_FBId = _FBId;
    }

    public string GetID()
    {
        return m_ID;
    }

    public string GetName()
    {
        return m_Name;
    }

    public string GetFBId()
    {
        return m_FBId;
    }

    /// <summary>
    /// Groups thousands, e.g. 1234567 gives "1,234,567".
    /// </summary>
    public string FormatCredits(int _Credits)
    {
        // Invariant culture keeps the commas on any locale; a negative amount keeps its sign, e.g.
        // -1500 gives "-1,500".
        return _Credits.ToString("N0", CultureInfo.InvariantCulture);
    }

    public void SaveUserStates(int _Credits)
    {
        // CSlotMachineBase.Start and MenuControllerScript.Start read "Credits" back, and get 0
        // before the first save.
        ObscuredPrefs.SetInt("Credits", _Credits);
        ObscuredPrefs.Save();
    }

    public void GetFBAvatar(string _FBId, Action<Sprite> _Callback, int _Size)
    {
        // Runs on this object, which outlives scene loads, so a download carries on after the
        // scene that asked for it is gone.
        StartCoroutine(GetFBAvatarCoroutine(_FBId, _Callback, _Size));
    }

    /// <summary>
    /// Hands null for an empty id or a failed download.
    /// </summary>
    public IEnumerator GetFBAvatarCoroutine(string _FBId, Action<Sprite> _Callback, int _Size)
    {
        // Guests have an empty social id, so they get null without a request.
        if (string.IsNullOrEmpty(_FBId))
        {
            _Callback(null);
            yield break;
        }
        WWW Request = new WWW(string.Format(AvatarUrl, _FBId, _Size));
        // Resumes when the download has finished or failed.
        yield return Request;
        if (Request.error != null)
        {
            _Callback(null);
            yield break;
        }
        Texture2D Avatar = Request.texture;
        // Covers the whole texture, with the pivot at the centre.
        _Callback(Sprite.Create(Avatar, new Rect(0, 0, Avatar.width, Avatar.height), new Vector2(0.5f, 0.5f)));
    }

    /// <summary>
    /// Counts the player's matches whose prize is not taken; 0 when logged out.
    /// </summary>
    public void GetTornamentNotificationsCount(Action<int> _Callback)
    {
        if (!IsFBLoggedIn())
        {
            // Answers at once with no request, so the callback runs before this method returns.
            _Callback(0);
            return;
        }
        new LogEventRequest().SetEventKey("USER_MATCH_GET_DATA").Send((response) =>
        {
            int Count = 0;
            // An error or a missing "Matches" list gives 0.
            if (!response.HasErrors && response.ScriptData.ContainsKey("Matches"))
            {
                foreach (GSData Match in response.ScriptData.GetGSDataList("Matches"))
                {
                    // Any value other than 1 counts, e.g. 0.
                    if (Match.GetInt("IsPrizeGot") != 1)
                    {
                        Count++;
                    }
                }
            }
            _Callback(Count);
        });
    }

    public void SetTournamentSpinCount(int _SpinCount)
    {
        m_TournamentSpinCount = _SpinCount;
    }

    public int GetTournamentSpinCount()
    {
        return m_TournamentSpinCount;
    }

    public void SetTournamentTime(int _Time)
    {
        m_TournamentTime = _Time;
    }

    public int GetTournamentTime()
    {
        return m_TournamentTime;
    }

    public void SetTournamentConnectTime(int _Time)
    {
        m_TournamentConnectTime = _Time;
    }

    public int GetTournamentConnectTime()
    {
        return m_TournamentConnectTime;
    }

    public void SetTournamentGroupID(int _GroupID)
    {
        m_TournamentGroupID = _GroupID;
    }

    public int GetTournamentGroupID()
    {
        return m_TournamentGroupID;
    }

    public void ClearTournamentData()
    {
        m_TournamentsData.Clear();
    }

    public void AddTournamentData(string _Type, CTournamentData _Data)
    {
        // The indexer replaces an entry of the same type, where Add would throw.
        m_TournamentsData[_Type] = _Data;
    }

    /// <summary>
    /// Null for a type the "Tournaments" property did not list.
    /// </summary>
    public CTournamentData GetTournamentData(string _Type)
    {
        CTournamentData Data;
        // A null type is looked up as the empty string, since Dictionary throws on a null key; a
        // miss leaves Data null.
        m_TournamentsData.TryGetValue(_Type ?? string.Empty, out Data);
        return Data;
    }

    public void SetCurrentTournament(string _Type, int _EntryCost, CCurrentTournamentData _Data)
    {
        // CTournamentButton's Play and Info handlers set all three at once.
        m_CurrentTournamentType = _Type;
        m_CurrentTournamentEntryCost = _EntryCost;
        m_CurrentTournamentData = _Data;
    }

    public string GetCurrentTournamentType()
    {
        return m_CurrentTournamentType;
    }

    public int GetCurrentTournamentEntryCost()
    {
        return m_CurrentTournamentEntryCost;
    }

    public CCurrentTournamentData GetCurrentTournamentData()
    {
        return m_CurrentTournamentData;
    }
}

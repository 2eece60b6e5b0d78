/*
 * Starts the program at "FirstScene" with the user's settings, passes the user's actions in and
 * prints what a player would see: the scene, every active non-empty text with its path, the
 * sprites and buttons shown, and the new log lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Facebook.Unity;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.UI;

public class HostSettings
{
    public string ServerDataFile;
    public bool Offline;
    public string Version = "1.0";
    public string DataFolder = ".slots-data";
    public string AvatarFolder;
    public string SocialUser;
}

public static class Host
{
    static int s_PrintedLog;

    public static void Start(HostSettings _Settings)
    {
        Engine.Reset();
        s_PrintedLog = 0;
        Application.version = _Settings.Version;
        Application.persistentDataPath = Path.GetFullPath(_Settings.DataFolder);
        Application.internetReachability = _Settings.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        GSServer.DataFile = _Settings.ServerDataFile == null ? null : Path.GetFullPath(_Settings.ServerDataFile);
        GameSparks.Api.Messages.MatchFoundMessage.Listener = null;
        FB.StandInUserId = _Settings.SocialUser;
        FB.StandInToken = _Settings.SocialUser == null ? null : "token-" + _Settings.SocialUser;
        if (_Settings.SocialUser != null)
        {
            // The player signed in with the social SDK in an earlier session.
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("FacebookLoged", true);
        }
        UserManager.AvatarUrl = new Uri(Path.GetFullPath(_Settings.AvatarFolder ?? "avatars") + "/").AbsoluteUri + "{0}.png";
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadFirstScene("FirstScene");
        Engine.Step();
    }

    public static void Wait(float _Seconds)
    {
        for (int Frame = 0; Frame < Math.Round(_Seconds / Time.deltaTime) && !Engine.QuitRequested; Frame++)
        {
            Engine.Step();
        }
    }

    /// <summary>The active components of a type in the scene, in scene order.</summary>
    public static List<T> FindAll<T>() where T : Component
    {
        return All().SelectMany(x => x.GetComponents<T>()).ToList();
    }

    public static T Find<T>() where T : Component
    {
        return FindAll<T>().FirstOrDefault();
    }

    static IEnumerable<GameObject> All()
    {
        Stack<Transform> Pending = new Stack<Transform>(Engine.Roots.Select(x => x.transform).Reverse());
        while (Pending.Count > 0)
        {
            Transform Item = Pending.Pop();
            if (!Item.gameObject.activeInHierarchy) continue;
            yield return Item.gameObject;
            for (int Index = Item.childCount - 1; Index >= 0; Index--) Pending.Push(Item.GetChild(Index));
        }
    }

    static string PathOf(Transform _Item)
    {
        return _Item.parent == null ? _Item.name : PathOf(_Item.parent) + "/" + _Item.name;
    }

    /// <summary>
    /// One action: "wait SECONDS", "call Component[:N].Method [argument]" (what a button's
    /// OnClick does, on the N-th active one) or "toggle Component.Field INDEX" (turns that toggle
    /// of the list on and the others off). A call or toggle is followed by one frame, and more
    /// while it loads scenes, until the last one has started and had its first answers.
    /// </summary>
    public static void Run(string _Line)
    {
        string[] Words = _Line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (Words.Length == 0) return;
        if (Words[0] == "wait")
        {
            Wait(float.Parse(Words[1], CultureInfo.InvariantCulture));
            return;
        }
        string[] Target = Words[1].Split('.');
        string[] TypeAndIndex = Target[0].Split(':');
        Component Owner = FindAll<Component>().Where(x => x.GetType().Name == TypeAndIndex[0]).ElementAtOrDefault(TypeAndIndex.Length > 1 ? int.Parse(TypeAndIndex[1]) : 0);
        if (Owner == null) throw new ArgumentException("No active " + Target[0] + " in " + Engine.SceneName);
        if (Words[0] == "call")
        {
            MethodInfo Method = Owner.GetType().GetMethods().First(x => x.Name == Target[1]);
            object[] Arguments = Method.GetParameters().Select((x, i) => i == 0 && Words.Length > 2 ? Convert.ChangeType(Words[2], x.ParameterType, CultureInfo.InvariantCulture) : x.DefaultValue).ToArray();
            Method.Invoke(Owner, Arguments);
        }
        else if (Words[0] == "toggle")
        {
            IList Toggles = (IList)Owner.GetType().GetField(Target[1]).GetValue(Owner);
            int Chosen = int.Parse(Words[2]);
            Toggle Clicked = (Toggle)Toggles[Chosen];
            if (!Clicked.interactable || !Clicked.gameObject.activeInHierarchy) throw new ArgumentException(Target[1] + " " + Chosen + " is not shown or not interactable");
            for (int Index = 0; Index < Toggles.Count; Index++) if (Index != Chosen) ((Toggle)Toggles[Index]).isOn = false;
            Clicked.isOn = true;
        }
        else throw new ArgumentException("Unknown action " + Words[0]);
        int Before = Engine.SceneLoads, Loads = Before;
        Engine.Step();
        while (Loads != Engine.SceneLoads && !Engine.QuitRequested)
        {
            // A loaded scene, new or reloaded, is shown once its scripts have started (a loading
            // scene may load on).
            Loads = Engine.SceneLoads;
            Engine.Step();
        }
        if (Loads != Before && !Engine.QuitRequested)
        {
            // And once the answers to what it asked on start have arrived.
            Engine.Step();
        }
    }

    public static string Describe()
    {
        StringBuilder Result = new StringBuilder();
        Result.AppendLine("== " + Engine.SceneName + "  (t=" + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s)");
        foreach (GameObject Item in All())
        {
            foreach (Component Part in Item.GetComponents<Component>())
            {
                string Text = Part is Text Plain ? Plain.text : Part is TMPro.TextMeshProUGUI Pro ? Pro.text : null;
                if (!string.IsNullOrEmpty(Text)) Result.AppendLine("  " + PathOf(Item.transform) + ": " + Text);
                if (Part is Image Picture && Picture.sprite) Result.AppendLine("  " + PathOf(Item.transform) + " [sprite " + Picture.sprite.name + "]");
                if (Part is Button) Result.AppendLine("  " + PathOf(Item.transform) + " [button]");
                if (Part is RawImage Raw && Raw.texture) Result.AppendLine("  " + PathOf(Item.transform) + " [texture " + Raw.texture.width + "x" + Raw.texture.height + "]");
            }
        }
        foreach (string Line in Engine.Log.Skip(s_PrintedLog)) Result.AppendLine("  > " + Line);
        s_PrintedLog = Engine.Log.Count;
        return Result.ToString();
    }
}

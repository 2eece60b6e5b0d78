// Test helper: starts the program through the host with the sample server data (edited per
// test) and a fresh data folder, and reads what the player sees.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    /// <summary>The rows under a list's content, in order.</summary>
    public static T[] Rows<T>(this Transform _Parent) where T : Component
    {
        return Enumerable.Range(0, _Parent.childCount).Select(x => _Parent.GetChild(x).GetComponent<T>()).Where(x => x).ToArray();
    }

    public static JsonNode Sample()
    {
        return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample-server.json")));
    }

    public static string Folder()
    {
        string Result = Path.Combine(Path.GetTempPath(), "slots-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Result);
        return Result;
    }

    public static string Server(Action<JsonNode> _Edit = null)
    {
        JsonNode Data = Sample();
        _Edit?.Invoke(Data);
        string FileName = Path.Combine(Folder(), "server.json");
        File.WriteAllText(FileName, Data.ToJsonString());
        return FileName;
    }

    public static HostSettings Settings(string _Server)
    {
        return new HostSettings { ServerDataFile = _Server, DataFolder = Folder(), AvatarFolder = Folder() };
    }

    /// <summary>Starts and waits until the Lobby (3 s).</summary>
    public static HostSettings ToLobby(Action<JsonNode> _Edit = null, Action<HostSettings> _Options = null)
    {
        HostSettings Result = Settings(Server(_Edit));
        _Options?.Invoke(Result);
        Host.Start(Result);
        Host.Wait(3);
        return Result;
    }

    /// <summary>Runs user actions, one a line.</summary>
    public static void Do(params string[] _Actions)
    {
        foreach (string Action in _Actions) Host.Run(Action);
    }

    public static bool Logged(string _Part)
    {
        return Engine.Log.Any(x => x.Contains(_Part));
    }

    public static int Count(string _Part)
    {
        return Engine.Log.Count(x => x.Contains(_Part));
    }

    /// <summary>What the screen shows: the host's description of the scene.</summary>
    public static string Screen()
    {
        return Host.Describe();
    }

    public static void Png(string _FileName, int _Width, int _Height)
    {
        byte[] Data = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.CopyTo(Data, 0);
        BitConverter.GetBytes(_Width).Reverse().ToArray().CopyTo(Data, 16);
        BitConverter.GetBytes(_Height).Reverse().ToArray().CopyTo(Data, 20);
        File.WriteAllBytes(_FileName, Data);
    }
}

/*
 * The start: dotnet run --project host -- [options], then actions on standard input, one a line.
 * Options: --server FILE (the GameSparks stand-in's data file), --offline, --version V
 * (Application.version), --data-dir DIR (where prefs are kept), --avatars DIR (avatar pictures,
 * {id}.png), --social USERID (a user signed in with the social SDK before).
 */
using System;

public static class Program
{
    public static int Main(string[] _Args)
    {
        HostSettings Settings = new HostSettings();
        for (int Index = 0; Index < _Args.Length; Index++)
        {
            switch (_Args[Index])
            {
                case "--server": Settings.ServerDataFile = _Args[++Index]; break;
                case "--offline": Settings.Offline = true; break;
                case "--version": Settings.Version = _Args[++Index]; break;
                case "--data-dir": Settings.DataFolder = _Args[++Index]; break;
                case "--avatars": Settings.AvatarFolder = _Args[++Index]; break;
                case "--social": Settings.SocialUser = _Args[++Index]; break;
                default: Console.Error.WriteLine("unknown option " + _Args[Index]); return 2;
            }
        }
        Host.Start(Settings);
        Console.Write(Host.Describe());
        string Line;
        while (!UnityEngine.Engine.QuitRequested && (Line = Console.ReadLine()) != null)
        {
            if (Line.Trim().Length == 0) continue;
            Console.WriteLine("$ " + Line);
            try
            {
                Host.Run(Line);
            }
            catch (Exception Error)
            {
                Console.WriteLine("! " + (Error.InnerException ?? Error).Message);
            }
            Console.Write(Host.Describe());
        }
        return 0;
    }
}

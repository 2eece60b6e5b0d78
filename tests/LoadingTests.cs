/*
 * Checks the boot from the Loading scene to the Lobby: guest sign-in by device, social sign-in
 * when the SDK reports a user, and the offline, failed and timed-out paths. It also checks how the
 * server's pack_slots properties are copied into ObscuredPrefs and kept across a restart with the
 * same settings.
 */
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class LoadingTests
{
    [Fact]
    public void BootAndLoadingSignInAsGuestCopyPackSlotsAndOpenTheLobby()
    {
        Play.ToLobby();

        // The guest with an empty social id still counts as logged in, and starts with 1000
        // credits, shown as 1,000.
        Assert.Equal("Lobby", Engine.SceneName);
        Assert.True(Play.Logged("LoadScene: Loading"));
        Assert.Equal("Slot1", UserManager.Instance.SlotSceneName);
        Assert.True(UserManager.Instance.IsFBLoggedIn());
        Assert.Equal("Guest 7", UserManager.Instance.GetName());
        Assert.Equal("", UserManager.Instance.GetFBId());
        Assert.Equal(1000, ObscuredPrefs.GetInt("Credits"));
        Assert.Equal("0.9", ObscuredPrefs.GetString("RequiredMinVersion"));
        Assert.Equal(30, ObscuredPrefs.GetInt("BannerVerboseRefresh"));
        // Only the config whose SceneName is the build's slot scene is saved.
        Assert.Equal(20, ObscuredPrefs.GetInt("MaxLines"));
        Assert.False(ObscuredPrefs.GetBool("ShowReal"));
        Assert.Contains("MenuControllerScript/CreditsText: 1,000", Play.Screen());
    }

    [Fact]
    public void ASecondStartKeepsTheSavedCredits()
    {
        // Restarting with the returned settings must keep the 4321 saved here, not reset it to the
        // default credits.
        HostSettings Settings = Play.ToLobby();
        UserManager.Instance.SaveUserStates(4321);

        Host.Start(Settings);
        Host.Wait(3);

        Assert.Equal(4321, ObscuredPrefs.GetInt("Credits"));
        Assert.False(Play.Logged("SAVE DEFAULT CREDITS"));
    }

    [Fact]
    public void OfflineOpensTheLobbyLoggedOutWithoutRequests()
    {
        Play.ToLobby(null, x => x.Offline = true);

        Assert.Equal("Lobby", Engine.SceneName);
        Assert.False(UserManager.Instance.IsFBLoggedIn());
        Assert.False(Play.Logged("GS request"));
    }

    [Fact]
    public void WithoutTheServerLoadingGivesUpAfterItsTimeout()
    {
        // Started without ToLobby, the loading scene is still up at 21.5 s, and the lobby, logged
        // out, is up at 22.5 s, so the timeout falls between the two.
        HostSettings Settings = Play.Settings(null);
        Host.Start(Settings);

        Host.Wait(21.5f);
        Assert.Equal("Loading", Engine.SceneName);
        Host.Wait(1);

        Assert.Equal("Lobby", Engine.SceneName);
        Assert.False(UserManager.Instance.IsFBLoggedIn());
    }

    [Fact]
    public void SocialSignInIsUsedOnlyWhenTheSdkIsLoggedIn()
    {
        // With a social user set, the social connect request replaces device sign-in, and its id
        // becomes the user's id.
        Play.ToLobby(null, x => x.SocialUser = "fb9");

        Assert.True(Play.Logged("FacebookConnectRequest"));
        Assert.False(Play.Logged("DeviceAuthenticationRequest"));
        Assert.Equal("fb9", UserManager.Instance.GetFBId());
    }

    [Fact]
    public void AFailedSignInOpensTheLobbyLoggedOut()
    {
        // Removing the player from the server data makes the device sign-in fail.
        Play.ToLobby(x => x.AsObject().Remove("player"));

        Assert.True(Play.Logged("DeviceAuthenticationRequest"));
        Assert.Equal("Lobby", Engine.SceneName);
        Assert.False(UserManager.Instance.IsFBLoggedIn());
    }

    [Fact]
    public void AbsentKeysAndAMissingPropertyKeepEarlierValues()
    {
        // On the second start, the removed RequiredMinVersion keeps 0.9 and the new
        // RecommendedMinVersion is saved. Since Slot1 no longer names the build's slot scene,
        // MaxLines stays 20.
        HostSettings Settings = Play.ToLobby();
        string Server = Play.Server(x =>
        {
            JsonObject Pack = x["properties"]["pack_slots"].AsObject();
            Pack.Remove("RequiredMinVersion");
            Pack["Slot1"]["SceneName"] = "Other";
            Pack["RecommendedMinVersion"] = "2.5";
        });
        Settings.ServerDataFile = Server;
        Host.Start(Settings);
        Host.Wait(3);

        Assert.Equal("0.9", ObscuredPrefs.GetString("RequiredMinVersion"));
        Assert.Equal("2.5", ObscuredPrefs.GetString("RecommendedMinVersion"));
        Assert.Equal(20, ObscuredPrefs.GetInt("MaxLines"));

        // A server with no pack_slots at all still reaches the lobby and leaves the saved values
        // as they were.
        Settings.ServerDataFile = Play.Server(x => x["properties"].AsObject().Remove("pack_slots"));
        Host.Start(Settings);
        Host.Wait(3);

        Assert.Equal("Lobby", Engine.SceneName);
        Assert.Equal("2.5", ObscuredPrefs.GetString("RecommendedMinVersion"));
    }
}

/*
 * Checks the lobby and its panels against the server data Play sets up: start logging and the exit
 * delay, the tournament badge, the no-internet screen, and the update dialogs chosen by comparing
 * the app version with the required and recommended ones. It also covers the leaderboard and its
 * avatars and the tournament planks. LobbyToolsTests covers the debug screen presets, the debug ad
 * and credit buttons, and the favorites lookup. Several tests press debug screen button 0 to
 * rebuild the lobby and see what holds after the reload.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using CurvedUI;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Returns the Matches array of the USER_MATCH_GET_DATA event, so a test can edit the matches
    /// in place.
    /// </summary>
    static JsonArray Matches(JsonNode _Data)
    {
        return _Data["events"]["USER_MATCH_GET_DATA"]["Matches"].AsArray();
    }

    [Fact]
    public void LobbyLogsStartShowsTheBadgeAndExitQuitsLater()
    {
        Play.ToLobby();

        Assert.True(Play.Logged("Analytics event: Slots MainMenu Start"));
        Assert.True(Play.Logged("StartApp loadAd"));
        Assert.Contains("CLobby/TornamentNotificationText: 3", Play.Screen());

        // Quit is requested only after a delay under 0.3 s, following the exit log and a StartApp
        // ad.
        Play.Do("call CLobby.ExitGame");
        Assert.True(Play.Logged("MainMenu Exit") && Play.Logged("StartApp showAd"));
        Assert.False(Engine.QuitRequested);
        Host.Wait(0.3f);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void TheBadgeHidesWhenEveryPrizeIsTakenOrLoggedOut()
    {
        // With every match's IsPrizeGot set to 1 the badge hides; offline it hides too, and no
        // match request is sent.
        Play.ToLobby(x => { foreach (JsonNode Match in Matches(x)) Match["IsPrizeGot"] = 1; });
        Assert.False(Host.Find<CLobby>().TornamentNotification.gameObject.activeSelf);

        Play.ToLobby(null, x => x.Offline = true);
        Assert.False(Host.Find<CLobby>().TornamentNotification.gameObject.activeSelf);
        Assert.False(Play.Logged("USER_MATCH_GET_DATA"));
    }

    [Fact]
    public void RequiredInternetWithoutInternetOpensTheRetryScreen()
    {
        Play.ToLobby(null, x => x.Offline = true);
        // The builder is swapped so that every Lobby built after this point has RequiredInternet
        // set; the reload by debug button 0 then lands on the retry screen.
        Engine.SceneBuilder = _Name =>
        {
            Scenes.Build(_Name);
            if (_Name == "Lobby") Host.Find<CLobby>().RequiredInternet = true;
        };
        Play.Do("call DebugControllerScript.ScreenButtonPressed 0");
        Host.Wait(0.2f);
        Assert.Equal("InetNotAvaible", Engine.SceneName);

        // Try again stays on the retry screen while the network is unreachable, and returns to the
        // lobby once reachability is set to a local network.
        Play.Do("call InetNotAvaibleScript.ButtonTryAgainPressed");
        Assert.Equal("InetNotAvaible", Engine.SceneName);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Play.Do("call InetNotAvaibleScript.ButtonTryAgainPressed");
        Assert.Equal("Lobby", Engine.SceneName);
        Assert.NotNull(Host.Find<MenuControllerScript>());

        Application.internetReachability = NetworkReachability.NotReachable;
        Play.Do("call DebugControllerScript.ScreenButtonPressed 0", "wait 0.2", "call InetNotAvaibleScript.ButtonQuitPressed");
        Assert.True(Engine.QuitRequested);
    }

    /// <summary>
    /// Writes a 40 by 30 PNG for the required image and points the recommended image at a file that
    /// does not exist. The required version from the server is 0.9 and _Version is the app's, so
    /// 0.8.5 gets the required dialog, 0.95 gets the recommended one and 1.0 gets neither.
    /// </summary>
    static MenuControllerScript VersionLobby(string _Version, string _Recommended = "1.0")
    {
        string Image = Path.Combine(Play.Folder(), "required.png");
        Play.Png(Image, 40, 30);
        Play.ToLobby(x =>
        {
            x["properties"]["pack_slots"]["RecommendedMinVersion"] = _Recommended;
            x["properties"]["pack_slots"]["image_update_required_url"] = new Uri(Image).AbsoluteUri;
            x["properties"]["pack_slots"]["image_update_recommended_url"] = new Uri(Image + ".missing").AbsoluteUri;
        }, x => x.Version = _Version);
        Host.Wait(0.2f);
        return Host.Find<MenuControllerScript>();
    }

    [Fact]
    public void BelowTheRequiredVersionTheUpdateDialogHidesTheMenuAndHasNoPlay()
    {
        // Below the required version, the slots, leaderboard and history buttons hide, there is no
        // Play button, and the picture comes from the 40-pixel file.
        MenuControllerScript Menu = VersionLobby("0.8.5");
        UpdateControllerScript Update = Host.Find<UpdateControllerScript>();

        Assert.False(Menu.SlotsButton.gameObject.activeSelf || Menu.LeaderboardButton.gameObject.activeSelf || Menu.TournamentsHistoryButton.gameObject.activeSelf);
        Assert.True(Update.ContentParent.activeSelf);
        Assert.False(Update.PlayAppButton.gameObject.activeSelf);
        Assert.Equal("Please update to keep playing.", Update.MessageText.text);
        Assert.True(Update.MessageRawImage.gameObject.activeSelf);
        Assert.Equal(40, Update.MessageRawImage.texture.width);

        // Update opens the store page and then requests quit.
        Play.Do("call UpdateControllerScript.UpdateAppButtonPressed");
        Assert.True(Play.Logged("OpenURL: market://details?id=slots"));
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void TheRecommendedDialogHasPlayWhichRestoresTheMenuOnce()
    {
        MenuControllerScript Menu = VersionLobby("0.95");
        UpdateControllerScript Update = Host.Find<UpdateControllerScript>();
        Assert.Equal("A new version is out.", Update.MessageText.text);
        Assert.True(Update.PlayAppButton.gameObject.activeSelf);
        // A failed download shows no picture; the dialog still shows.
        Assert.False(Update.MessageRawImage.gameObject.activeSelf);

        // Play hides the dialog and brings back the menu; after a lobby reload the dialog stays
        // hidden.
        Play.Do("call UpdateControllerScript.PlayAppButtonPressed");
        Assert.False(Update.ContentParent.activeSelf);
        Assert.True(Menu.SlotsButton.gameObject.activeSelf);

        Play.Do("call DebugControllerScript.ScreenButtonPressed 0");
        Host.Wait(0.2f);
        Assert.False(Host.Find<UpdateControllerScript>().ContentParent.activeSelf);
    }

    [Fact]
    public void AtOrAboveBothVersionsNoDialogShows()
    {
        // 1.0 equals the recommended version, which is enough to skip the dialog.
        MenuControllerScript Menu = VersionLobby("1.0");
        Assert.False(Host.Find<UpdateControllerScript>().ContentParent.activeSelf);
        Assert.True(Menu.SlotsButton.gameObject.activeSelf);
        // Parts compare as numbers: 1.10 is above 1.9.
        VersionLobby("1.10", "1.9");
        Assert.False(Host.Find<UpdateControllerScript>().ContentParent.activeSelf);
    }

    [Fact]
    public void LeaderboardPanelListsRowsAndThePlayersOwnRow()
    {
        // The guest's own row is third, and the panel's own place and credits fields show the same
        // third place and 1,000.
        Play.ToLobby();
        Play.Do("call MenuControllerScript.ShowPanel 1", "wait 0.3");

        LeaderboardScript Board = Host.Find<LeaderboardScript>();
        CLeaderboardPanel[] Rows = Board.LeaderboardScrollRect.content.Rows<CLeaderboardPanel>();
        Assert.Equal(new[] { "Ann", "Bob", "Guest 7", "Cid" }, Rows.Select(x => x.NameText.text));
        Assert.Equal("2,500,000", Rows[0].ScoreText.text);
        Assert.Equal("DE", Rows[0].Country.text);
        Assert.Equal("3", Board.YouPlaceText.text);
        Assert.Equal("1,000", Board.YouCreditsText.text);
    }

    [Fact]
    public void ALockedUserJoinsTheListWithLocalCreditsRenumbered()
    {
        // A locked user is placed by local credits: 2,000,000 puts the guest between Ann and Bob,
        // the places are numbered again from 1 to 4, and the own-place text hides.
        Play.ToLobby();
        UserManager.Instance.UserIsLock = true;
        UserManager.Instance.SaveUserStates(2000000);
        Play.Do("call MenuControllerScript.ShowPanel 1", "wait 0.3");

        LeaderboardScript Board = Host.Find<LeaderboardScript>();
        CLeaderboardPanel[] Rows = Board.LeaderboardScrollRect.content.Rows<CLeaderboardPanel>();
        Assert.Equal(new[] { "1 Ann", "2 Guest 7", "3 Bob", "4 Cid" }, Rows.Select(x => x.PlaceText.text + " " + x.NameText.text));
        Assert.Equal("2,000,000", Rows[1].ScoreText.text);
        Assert.False(Board.YouPlaceText.gameObject.activeSelf);
    }

    [Fact]
    public void AvatarsLoadOnlyWhileTheLeaderboardPanelIsShown()
    {
        // Showing panel 0 right after panel 1, before any wait, leaves no avatar load logged; once
        // the panel stays shown, the file is used for Ann's row.
        HostSettings Settings = Play.ToLobby();
        Play.Png(Path.Combine(Settings.AvatarFolder, "fb2.png"), 8, 8);
        Play.Do("call MenuControllerScript.ShowPanel 1", "call MenuControllerScript.ShowPanel 0", "wait 0.3");
        Assert.False(Play.Logged("fb2.png"));

        Play.Do("call MenuControllerScript.ShowPanel 1", "wait 0.3");
        CLeaderboardPanel Ann = Host.Find<LeaderboardScript>().LeaderboardScrollRect.content.Rows<CLeaderboardPanel>()[0];
        Assert.Equal("fb2.png", Ann.UserAvatarImage.sprite.name);
    }

    [Fact]
    public void TournamentsPanelShowsHighOrLowPlankByCreditsAndThePrizeTable()
    {
        // TM_BIG exists and the tournament time is 300.
        Play.ToLobby();
        Play.Do("call MenuControllerScript.ShowPanel 2", "wait 0.3");
        TournamentControllerScript Panel = Host.Find<TournamentControllerScript>();

        Assert.NotNull(UserManager.Instance.GetTournamentData("TM_BIG"));
        Assert.Equal(300, UserManager.Instance.GetTournamentTime());
        CTournamentButton[] Visible = Panel.TournamentVisibleListParent.Rows<CTournamentButton>();
        // The visible planks cost 1,000 and 100, and the other list holds 500; with 1000 credits
        // only the 100 plank and the low switch show.
        Assert.Equal(new[] { "1,000", "100" }, Visible.Select(x => x.EntryCostText.text));
        Assert.Equal("500", Panel.TournamentListParent.Rows<CTournamentButton>().Single().EntryCostText.text);
        Assert.False(Visible[0].gameObject.activeSelf);
        Assert.True(Visible[1].gameObject.activeSelf && Panel.ButtonTournamentLowOn.activeSelf);

        // Switching to the high plank swaps which plank is active and plays the click sound.
        Play.Do("call TournamentControllerScript.ShowHighTournamentPanel");
        Assert.True(Visible[0].gameObject.activeSelf && !Visible[1].gameObject.activeSelf);
        Assert.True(Panel.ButtonTournamentHighOn.activeSelf && Play.Logged("Sound: ButtonClick"));

        Play.Do("call CTournamentButton.OnInfoButtonClick");
        Assert.Equal(new[] { "5,000", "2,500", "2,500" }, Panel.PrizePoolPage.content.Rows<CPrizePoolPanel>().Select(x => x.PrizeText.text));
    }

    [Fact]
    public void RichPlayersSeeTheHighPlankFirst()
    {
        Play.ToLobby();
        // With 1,000,000 credits, the button Host.Find returns shows the 1,000 entry of the high
        // plank.
        UserManager.Instance.SaveUserStates(1000000);
        Play.Do("call MenuControllerScript.ShowPanel 2", "wait 0.3");
        Assert.Equal("1,000", Host.Find<CTournamentButton>().EntryCostText.text);
    }
}

/// <summary>
/// Tools reached through the debug controller, plus the favorites lookup.
/// </summary>
public class LobbyToolsTests
{
    /// <summary>
    /// Index 3 gives a 40-degree curve and a camera z of -2.46; index 8 gives 90 degrees and a z of
    /// 0.
    /// </summary>
    [Theory]
    [InlineData(3, 40, -2.46f)]
    [InlineData(8, 90, 0f)]
    public void DebugScreenPresetSetsAngleAndCameraAfterTheLobbyReloads(int _Index, int _Angle, float _Z)
    {
        Play.ToLobby();
        Play.Do("call DebugControllerScript.ScreenButtonPressed " + _Index);

        Assert.Equal(_Index, UserManager.Instance.UISettingsIndex);
        DebugControllerScript Debug = Host.Find<DebugControllerScript>();
        Assert.Equal(_Angle, Debug.UISettings.Angle);
        Assert.Equal(_Z, Debug.MainCamera.transform.localPosition.z);
    }

    [Fact]
    public void DebugAdButtonsReachTheAdsAndAddCreditsSaves()
    {
        Play.ToLobby();
        // The stub's rewarded video answers false, so the callback logs False; the last ad log,
        // Banner: Show, also appears in the debug text.
        Play.Do("call DebugControllerScript.ButtonLinkPressed", "call DebugControllerScript.ButtonShowVideoPressed", "call DebugControllerScript.ButtonShowBannerPressed");
        Assert.True(Play.Logged("Ads ShowVideo CALLBACK: Value=False") && Play.Logged("Ads Banner: Show"));
        Assert.Equal("Banner: Show", Host.Find<DebugControllerScript>().DebugText.text);

        // 1000 + 1,000,000 = 1,001,000, which is saved and shown with separators.
        Play.Do("call DebugControllerScript.Add1MCredits");
        Assert.Equal(1001000, ObscuredPrefs.GetInt("Credits"));
        Assert.Equal("1,001,000", Host.Find<MenuControllerScript>().CreditsText.text);
    }

    [Fact]
    public void FavoritesFindOnlyListedSlots()
    {
        Play.ToLobby();
        FavoritesControllerScript Favorites = Host.Find<FavoritesControllerScript>();
        // The lookup matches the exact name, so Slot1 is found after it is added and slot1 is not.
        Assert.False(Favorites.FindedSlotInFavoritesList("Slot1"));
        Favorites.FavoritesSlotList.Add("Slot1");
        Assert.True(Favorites.FindedSlotInFavoritesList("Slot1"));
        Assert.False(Favorites.FindedSlotInFavoritesList("slot1"));
    }
}

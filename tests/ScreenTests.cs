/*
 * Drives the menu screens through the host with action lines, then checks the built UI, the values
 * stored in UserManager and ObscuredPrefs, the scene name and the engine log. Each test reaches
 * the Lobby with Play.ToLobby, which can edit the sample server data or the host settings. It then
 * opens a screen with MenuControllerScript.SceneButtonPressed and waits before reading it. The
 * asserts that follow a "wait" action rely on that wait for timed UI work to finish.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Joins each row's place and name text with no separator, so Ann at place 1 reads "1Ann" and
    /// an empty page gives "".
    /// </summary>
    static string Names(RectTransform _Page)
    {
        return string.Join(",", _Page.Rows<CLeaderboardPanel>().Select(x => x.PlaceText.text + x.NameText.text));
    }

    [Fact]
    public void LeaderboardScreenFillsEachTabsOwnPageAndExitsToTheLobby()
    {
        // Removing MONTHLY_SCORE from the sample leaves the monthly tab with no rows. SocialUser
        // "fb9" ties the avatar to fb9.png in the avatar folder.
        HostSettings Settings = Play.ToLobby(x => x["leaderboards"].AsObject().Remove("MONTHLY_SCORE"), x => x.SocialUser = "fb9");
        // Writes an 8 by 8 image file named after the social user, and the avatar sprite is
        // expected to carry that file name.
        Play.Png(Path.Combine(Settings.AvatarFolder, "fb9.png"), 8, 8);
        Play.Do("call MenuControllerScript.SceneButtonPressed Leaderboard", "wait 0.3");

        CLeaderboard Board = Host.Find<CLeaderboard>();
        Assert.Equal("Guest 7", Board.UserNameText.text);
        Assert.Equal("1000", Board.UserCreditsText.text);
        Assert.Equal("fb9.png", Board.UserAvatarImage.sprite.name);
        // Page 0 holds the default tab, where Guest 7 sits third, and the user place text repeats
        // this as "3.".
        Assert.Equal("1Ann,2Bob,3Guest 7,4Cid", Names(Board.LeaderboardPages[0].content));
        Assert.Equal("3.", Board.UserLeaderboardPlaceText.text);

        // The Daily tab is clicked twice, yet page 1 must still list each row once.
        Play.Do("call CLeaderboard.OnDailyButtonClick", "wait 0.3", "call CLeaderboard.OnDailyButtonClick", "wait 0.3");
        Assert.Equal("1Bob,2Guest 7", Names(Board.LeaderboardPages[1].content));
        Assert.Equal("2.", Board.UserLeaderboardPlaceText.text);
        Assert.Equal("300", Board.UserLeaderboardScoreText.text);
        Assert.Equal(new[] { false, true, false, false }, Board.LeaderboardPages.Select(x => x.gameObject.activeSelf));
        Assert.True(Play.Logged("Sound: SelectMenu"));

        Play.Do("call CLeaderboard.OnWeeklyButtonClick", "wait 0.3");
        Assert.Equal("1Ann,2Guest 7", Names(Board.LeaderboardPages[2].content));

        Play.Do("call CLeaderboard.OnMonthlyButtonClick", "wait 0.3");
        // With the monthly data removed, the page is empty and the user place text keeps the "2."
        // from the weekly tab.
        Assert.Equal("", Names(Board.LeaderboardPages[3].content));
        Assert.Equal("2.", Board.UserLeaderboardPlaceText.text);

        // The scene is still Leaderboard 0.8 s after the exit and the Lobby 0.2 s later, so the
        // switch lands between 0.8 s and 1.0 s.
        Play.Do("call CLeaderboard.OnExitButtonClick", "wait 0.8");
        Assert.True(Play.Logged("Sound: BackClose"));
        Assert.Equal("Leaderboard", Engine.SceneName);
        Host.Wait(0.2f);
        Assert.Equal("Lobby", Engine.SceneName);
    }

    [Fact]
    public void TournamentsScreenWithoutALoginRequestsNothing()
    {
        // Offline settings stand for a player with no login, so opening the screen must log no "GS
        // request" and build no planks on page 0.
        Play.ToLobby(null, x => x.Offline = true);
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3");
        Assert.Equal("TournamentsMenu", Engine.SceneName);
        Assert.False(Play.Logged("GS request"));
        Assert.Empty(Host.Find<CTournamentsMenu>().TournamentPages[0].Rows<CTournamentButton>());
    }

    [Fact]
    public void TournamentsScreenBuildsTheStoredGroupAndSwitchesGroups()
    {
        Play.ToLobby();
        // The group ID is stored before the screen opens, so the screen is built on page 1.
        UserManager.Instance.SetTournamentGroupID(1);
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3");
        CTournamentsMenu Menu = Host.Find<CTournamentsMenu>();

        // Each entry is activeSelf followed by interactable. Button 2 is shown but not
        // interactable, and button 3 is hidden but interactable.
        Assert.Equal(new[] { "True True", "True True", "True False", "False True" }, Menu.TournamentTypeButtons.Select(x => x.gameObject.activeSelf + " " + x.interactable));
        Assert.Equal("Fifty players, big prizes.", Menu.TournamentDescriptionText.text);
        CTournamentButton[] Planks = Menu.TournamentPages[1].Rows<CTournamentButton>();
        // Each prize pool is 50 times its entry cost, so 1,000 gives 50,000, and the planks run
        // from the highest entry cost down.
        Assert.Equal(new[] { "Big League 1,000 50,000", "Big League 500 25,000", "Big League 100 5,000" }, Planks.Select(x => x.NameText.text + " " + x.EntryCostText.text + " " + x.PrizePoolText.text));
        // Planks are placed 80 units apart, going down from y 0.
        Assert.Equal(new[] { 0f, -80f, -160f }, Planks.Select(x => x.transform.localPosition.y));
        // Building the stored group plays no select sound; only the user's toggle below plays it.
        Assert.False(Play.Logged("Sound: SelectMenu"));

        // Toggling button 0 requests the TM_FAST lost times, plays the select sound, fills page 0
        // with three planks, shows only that page and stores group 0.
        Play.Do("toggle CTournamentsMenu.TournamentTypeButtons 0", "wait 0.2");
        Assert.True(Play.Logged("USER_MATCH_GET_LOST_TIME Type=TM_FAST") && Play.Logged("Sound: SelectMenu"));
        Assert.Equal(3, Menu.TournamentPages[0].Rows<CTournamentButton>().Length);
        Assert.Equal(new[] { true, false, false, false }, Menu.TournamentPages.Select(x => x.gameObject.activeSelf));
        Assert.Equal(0, UserManager.Instance.GetTournamentGroupID());

        Play.Do("call CTournamentsMenu.OnHistoryButtonClick");
        Assert.Equal("TournamentsHistory", Engine.SceneName);
    }

    [Fact]
    public void PlankPlayStoresTheTournamentAndOpensItsInfoOrItsMatch()
    {
        Play.ToLobby();
        // Plank 0 of the first group has no saved match in the sample, so its play button opens
        // TournamentInfo.
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentButton:0.OnPlayButtonClick");

        Assert.Equal("TournamentInfo", Engine.SceneName);
        Assert.Equal("TM_FAST", UserManager.Instance.GetCurrentTournamentType());
        Assert.Equal(1000, UserManager.Instance.GetCurrentTournamentEntryCost());
        // With no saved match, the current data has no ID and the full 20 spins, and the
        // tournament is not yet flagged active.
        Assert.Null(UserManager.Instance.GetCurrentTournamentData().m_ID);
        Assert.Equal(20, UserManager.Instance.GetCurrentTournamentData().m_SpinCount);
        Assert.False(ObscuredPrefs.GetBool("IsTournamentActive"));

        // After leaving the info screen, the waits let the menu come back and rebuild. Plank 1 is
        // then played, and it holds the saved match M9.
        Play.Do("call CTournamentInfo.OnExitButtonCkick", "wait 1.1", "wait 0.3", "call CTournamentButton:1.OnPlayButtonClick");
        CCurrentTournamentData Match = UserManager.Instance.GetCurrentTournamentData();
        // M9's saved values load unchanged, the tournament is flagged active and the slot opens at
        // once. Credits stay at 1000, so resuming charges nothing.
        Assert.Equal(new object[] { "M9", 12, 150, 2400, 2400 }, new object[] { Match.m_ID, Match.m_SpinCount, Match.m_TimeLeft, Match.m_Score, Match.m_WinSum });
        Assert.True(ObscuredPrefs.GetBool("IsTournamentActive"));
        Assert.Equal("KefaSlotScene", Engine.SceneName);
        Assert.Equal(1000, ObscuredPrefs.GetInt("Credits"));
    }

    [Fact]
    public void PlankInfoAsksItsControllerOnlyWhereItHasOne()
    {
        Play.ToLobby();
        // The info button of plank 2 stores its entry cost of 100, but the scene stays
        // TournamentsMenu.
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentButton:2.OnInfoButtonClick");
        Assert.Equal(100, UserManager.Instance.GetCurrentTournamentEntryCost());
        Assert.Equal("TournamentsMenu", Engine.SceneName);
    }

    [Fact]
    public void TournamentInfoShowsTheTournamentAndPlayChargesTheEntryCost()
    {
        Play.ToLobby();
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "toggle CTournamentsMenu.TournamentTypeButtons 1", "wait 0.2", "call CTournamentButton:0.OnPlayButtonClick");
        CTournamentInfo Info = Host.Find<CTournamentInfo>();

        Assert.Equal(new[] { "50", "05:00", "1000" }, new[] { Info.TournamentPlayerCountText.text, Info.TournamentDurationText.text, Info.TournamentEntryCostText.text });
        // The 50,000 pool is halved place by place: 25,000, then 12,500, then 6,250. Place 4 gets
        // the same 6,250 as place 3, so the four prizes add up to 50,000.
        Assert.Equal(new[] { "1 25,000", "2 12,500", "3 6,250", "4 6,250" }, Info.PrizePoolPage.content.Rows<CPrizePoolPanel>().Select(x => x.PlaceText.text + " " + x.PrizeText.text));

        Play.Do("call CTournamentInfo.OnPlayButtonClick");
        // Play takes the whole 1000 entry from the starting 1000 credits, leaving 0.
        Assert.Equal(0, ObscuredPrefs.GetInt("Credits"));
        Assert.True(ObscuredPrefs.GetBool("IsTournamentActive"));
        Assert.Equal("Slot1", Engine.SceneName);
    }

    [Fact]
    public void TournamentInfoSlotButtonsGoThroughTheLoader()
    {
        Play.ToLobby();
        // Plank 2 costs 100. The Slot2 button goes through LoadingAssetBundleScene and charges
        // that entry, so 1000 becomes 900.
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentButton:2.OnPlayButtonClick", "call CTournamentInfo.OnSlot2PlayButtonClick");
        Assert.True(Play.Logged("LoadScene: LoadingAssetBundleScene"));
        Assert.Equal(900, ObscuredPrefs.GetInt("Credits"));
    }

    [Fact]
    public void TournamentInfoPlayWithTooFewCreditsShowsThePanelAndChargesNothing()
    {
        Play.ToLobby();
        // 50 credits are below plank 2's entry of 100. Each of the three play buttons must then
        // charge nothing, keep the scene and show the not-enough-credit panel.
        ObscuredPrefs.SetInt("Credits", 50);
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentButton:2.OnPlayButtonClick",
            "call CTournamentInfo.OnPlayButtonClick", "call CTournamentInfo.OnSlot1PlayButtonClick", "call CTournamentInfo.OnSlot2PlayButtonClick");
        Assert.Equal(50, ObscuredPrefs.GetInt("Credits"));
        Assert.Equal("TournamentInfo", Engine.SceneName);
        Assert.True(Host.Find<CTournamentInfo>().NotEnoughCreditPanel.activeSelf);
    }
}

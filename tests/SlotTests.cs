/*
 * Plays tournament and normal slot sessions through the host. It checks the saved match state, the
 * participants window, the clock, the end of a tournament and the info menu. The Tournament helper
 * goes from the Lobby to a running CTournamentGame, and it uses the info screen's Play only for a
 * new match. Saved points edits of the sample data at the stored match M9. Server requests show up
 * only as engine log lines, so several tests compare log counts or log positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class SlotTests
{
    /// <summary>Plays the TournamentsMenu's plank: 0 is a new match, 1 the saved match M9.</summary>
    static CTournamentGame Tournament(int _Plank, Action<JsonNode> _Edit = null)
    {
        // Plank 0 needs the info screen's Play to start. Plank 1 resumes M9 and opens the slot
        // directly, so it skips that call.
        Play.ToLobby(_Edit);
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentButton:" + _Plank + ".OnPlayButtonClick");
        if (_Plank == 0)
        {
            Play.Do("call CTournamentInfo.OnPlayButtonClick");
        }
        // Gives the slot scene time to load before CTournamentGame is looked up.
        Host.Wait(0.3f);
        return Host.Find<CTournamentGame>();
    }

    static JsonNode Saved(JsonNode _Data)
    {
        // The first stored lost-time entry in the sample, which the tests edit as M9's saved
        // state.
        return _Data["events"]["USER_MATCH_GET_LOST_TIME"]["MatchesLostTime"][0];
    }

    static string[] Participants(CTournamentGame _Game)
    {
        // Skips hidden rows, so the array holds only the positions the window shows.
        return _Game.ParticipantsUI.Where(x => x.gameObject.activeSelf).Select(x => x.PositionNameText.text).ToArray();
    }

    [Fact]
    public void TheLoaderOpensKefaOrTheStoredSlotScene()
    {
        // Cleared first, so the assert below proves that the loader sets the interstitial flag.
        ZalsaNia.Ads.Instance.NeedShowInterstition = false;
        Play.ToLobby();
        Play.Do("call MenuControllerScript.SceneButtonPressed LoadingAssetBundleScene", "wait 0.2");
        Assert.Equal("KefaSlotScene", Engine.SceneName);
        Assert.True(ZalsaNia.Ads.Instance.NeedShowInterstition);

        // With Slot1 marked ShowReal, the loader opens Slot1 instead of KefaSlotScene.
        Play.ToLobby(x => x["properties"]["pack_slots"]["Slot1"]["ShowReal"] = true);
        Play.Do("call MenuControllerScript.SceneButtonPressed LoadingAssetBundleScene", "wait 0.2");
        Assert.Equal("Slot1", Engine.SceneName);
    }

    [Fact]
    public void ANewMatchIsAddedSavedAndRetriesCreateMatch()
    {
        // The new match is set up locally before any server match is found. Its ID starts with
        // Single_, it is saved with 20 spins and score 0, and the player is its only participant.
        CTournamentGame Game = Tournament(0);

        Assert.True(Play.Logged("USER_MATCH_ADD ID=Single_"));
        Assert.True(Play.Logged("Type=TM_FAST EntryCost=1000"));
        Assert.True(Play.Logged("USER_MATCH_SET_DATA SpinCount=20 Score=0"));
        Assert.Equal(new[] { "1.Guest 7" }, Participants(Game));
        Assert.Equal("20", Game.SpinLeftText.text);
        // The 300-second clock reads one second less, 04:59, right after the start.
        Assert.Equal("04:59", Game.TimeLeftText.text);
        Assert.Equal(1, Play.Count("CREATE_MATCH MatchShortCode=TM_FAST Skill=1000"));
        // CREATE_MATCH is sent once at the start and again only after about a minute: the count is
        // still one after 59 s and two after 60.5 s.
        Host.Wait(59);
        Assert.Equal(1, Play.Count("CREATE_MATCH"));
        Host.Wait(1.5f);
        Assert.Equal(2, Play.Count("CREATE_MATCH"));
    }

    [Fact]
    public void AFoundMatchReplacesTheSingleMatch()
    {
        CTournamentGame Game = Tournament(0, x => x["matchFound"] = new JsonObject { ["MatchId"] = "MF1" });
        Host.Wait(0.5f);

        // The fifth space-separated token of the first USER_MATCH_ADD line is expected to be the
        // single match's ID= field, and the test looks for it again in the delete line.
        string Single = Engine.Log.First(x => x.Contains("USER_MATCH_ADD")).Split(' ')[4];
        Assert.True(Play.Logged("USER_MATCH_DELETE " + Single));
        Assert.True(Play.Logged("USER_MATCH_ADD ID=MF1"));
        Assert.True(Play.Logged("SET_MATCH_DATA PlayerFBID= PlayerName=Guest 7 PlayerScore=0 EntryCost=1000 MatchID=MF1 MatchType=TM_FAST"));
        // The found match fills five visible participant rows instead of the lone player's row.
        Assert.Equal(5, Participants(Game).Length);
    }

    [Fact]
    public void AResumedMatchKeepsItsStateAndSpinsAddTheWinToTheScore()
    {
        CTournamentGame Game = Tournament(1);
        // M9 resumes at 2400 points, 12 spins and 150 s, and the clock shows 02:29. The match is
        // not added again.
        Assert.Equal(new[] { "2400", "12", "02:29" }, new[] { Game.ScoreText.text, Game.SpinLeftText.text, Game.TimeLeftText.text });
        Assert.False(Play.Logged("USER_MATCH_ADD"));

        List<int> Wins = new List<int>();
        // Whatever the reels give, each spin must raise the score by exactly the win it shows.
        for (int Spin = 0; Spin < 5; Spin++)
        {
            int Score = Game.GetScore();
            Play.Do("call CSlotMachineBase.SpinButtonPressed");
            Wins.Add(int.Parse(Game.WinText.text));
            Assert.Equal(Score + Wins[Spin], Game.GetScore());
        }
        // M9's entry (500) plays at its bet, 50, not at the slot's own 100.
        Assert.Contains(Wins, x => x % 100 == 50);
        // Five spins take 12 down to 7.
        Assert.Equal("7", Game.SpinLeftText.text);
        Assert.Equal(Game.GetScore().ToString(), Game.ScoreText.text);
        Assert.True(Play.Logged("MatchID=M9 MatchType=TM_FAST"));
        // Seven players, the player sixth: the rows below the first two show one above and one below.
        Assert.Equal(new[] { "1.Ann", "2.Bob", "5.Eve", "6.Guest 7", "7.Fay" }, Participants(Game));
    }

    [Fact]
    public void WhenThePlayerIsLastTheWindowShowsTheTwoAbove()
    {
        // Setting Players[5]'s score to 1 leaves Guest 7 seventh of seven after the spin. The
        // window then shows the two rows above instead of one above and one below.
        CTournamentGame Game = Tournament(1, x => x["events"]["SET_MATCH_DATA"]["Players"][5]["PlayerScore"] = 1);
        Play.Do("call CSlotMachineBase.SpinButtonPressed");
        Assert.Equal(new[] { "1.Ann", "2.Bob", "5.Eve", "6.Fay", "7.Guest 7" }, Participants(Game));
    }

    [Fact]
    public void TimeStopsDuringABonusGame()
    {
        // With a bonus game active, the clock holds at 150 through 5 s. After the last bonus spin
        // the clock runs again and drops below 149 within 2 s.
        CTournamentGame Game = Tournament(1, x => { Saved(x)["IsBonusGameActive"] = 1; Saved(x)["BonusSpinCount"] = 1; });
        Host.Wait(5);
        Assert.Equal(150, Game.GetTime());

        Play.Do("call CSlotMachineBase.SpinButtonPressed", "wait 2");
        Assert.True(Game.GetTime() < 149);
    }

    /// <summary>
    /// With (1, 150) the spins run out after one spin. With (12, 2) the time runs out during the
    /// 2-second wait.
    /// </summary>
    [Theory]
    [InlineData(1, 150)]
    [InlineData(12, 2)]
    public void TheTournamentIsOverWhenSpinsOrTimeRunOut(int _Spins, int _Time)
    {
        CTournamentGame Game = Tournament(1, x => { Saved(x)["SpinCount"] = _Spins; Saved(x)["TimeLeft"] = _Time; });
        Play.Do("call CSlotMachineBase.SpinButtonPressed", "wait 2");

        // Completion is logged for M9, the active flag is cleared, and the info menu shows the
        // over image with the final score.
        Assert.True(Play.Logged("USER_MATCH_COMPLETE ID=M9"));
        Assert.False(ObscuredPrefs.GetBool("IsTournamentActive"));
        CMenuInfo Menu = Host.Find<CMenuInfo>();
        Assert.True(Menu.TournamentOverImage.activeSelf);
        Assert.Equal(Game.GetScore().ToString(), Menu.TournamentsScoreText.text);
        Assert.True(Play.Logged("Animator TournamentOverImage: trigger ShowPanel"));
    }

    [Fact]
    public void TheInfoMenuSlidesInPagesWrapsAndSlidesOut()
    {
        Play.ToLobby();
        Play.Do("call MenuControllerScript.SceneButtonPressed LoadingAssetBundleScene", "wait 0.2");
        CMenuInfo Menu = Host.Find<CSlotMachineBase>().MenuInfo;
        Assert.False(Menu.gameObject.activeSelf);

        // Opening places the content at y 562 with Next disabled. One engine step moves it to 0
        // and enables Next.
        Host.Find<CSlotMachineBase>().InfoButtonPressed();
        Assert.Equal(562f, Menu.ScrollRect.content.anchoredPosition.y);
        Assert.False(Menu.NextButton.interactable);
        Engine.Step();
        Assert.Equal(0f, Menu.ScrollRect.content.anchoredPosition.y);
        Assert.True(Menu.NextButton.interactable);

        // Pages are 1006 units wide: Next moves to -1006, then -2012, and a third press wraps back
        // to 0.
        float[] Pages = Enumerable.Range(0, 3).Select(_ => { Menu.OnNextButtonClick(); return Menu.ScrollRect.content.anchoredPosition.x; }).ToArray();
        Assert.Equal(new[] { -1006f, -2012f, 0f }, Pages);

        // The menu is still active right after the first HideMenu. A second call 0.5 s later hides
        // it and puts the content back at y 562.
        Play.Do("call CMenuInfo.HideMenu");
        Assert.True(Menu.gameObject.activeSelf);
        Play.Do("wait 0.5", "call CMenuInfo.HideMenu", "wait 0.2");
        Assert.False(Menu.gameObject.activeSelf);
        Assert.Equal(562f, Menu.ScrollRect.content.anchoredPosition.y);
    }

    [Fact]
    public void NormalPlayShowsGameOverWhenShortAndOtherwisePaysFromCredits()
    {
        Play.ToLobby();
        // 50 credits are below the slot's bet of 100. The spin therefore shows the game-over panel
        // instead of the pages and takes no credits.
        UserManager.Instance.SaveUserStates(50);
        Play.Do("call MenuControllerScript.SceneButtonPressed LoadingAssetBundleScene", "wait 0.2", "call CSlotMachineBase.SpinButtonPressed");
        CMenuInfo Menu = Host.Find<CMenuInfo>();
        Assert.True(Menu.GameOverMenuPanel.activeSelf && !Menu.ScrollRect.gameObject.activeSelf);
        Assert.Equal(50, ObscuredPrefs.GetInt("Credits"));
        Play.Do("call CMenuInfo.OnGetMoreCreditsButtonClick");
        Assert.Equal("Lobby", Engine.SceneName);

        UserManager.Instance.SaveUserStates(150);
        Play.Do("call MenuControllerScript.SceneButtonPressed LoadingAssetBundleScene", "wait 0.2", "call CSlotMachineBase.SpinButtonPressed");
        // From 150 credits, the 100 bet leaves 50, and any win at that bet is a multiple of 100.
        // So credits minus 50 always divide evenly by 100.
        Assert.Equal(0, (ObscuredPrefs.GetInt("Credits") - 50) % 100);
        Play.Do("call CSlotMachineBase.InfoButtonPressed", "wait 0.2", "call CMenuInfo.OnMenuButtonClick");
        Assert.Equal("Lobby", Engine.SceneName);
    }

    [Fact]
    public void ExitsFromARunningTournamentSaveItsStateFirst()
    {
        Tournament(1);
        Play.Do("call CSlotMachineBase.InfoButtonPressed", "wait 0.2", "call CMenuInfo.OnTournamentsButtonClick");

        // M9's unchanged state (12 spins, 2400 score and win sum) must be saved before
        // TournamentsMenu loads. So the save line's last index in the log must come before the
        // scene load's.
        int Saved = Engine.Log.FindLastIndex(x => x.Contains("USER_MATCH_SET_DATA SpinCount=12 Score=2400 WinSum=2400"));
        Assert.True(Saved >= 0 && Saved < Engine.Log.FindLastIndex(x => x.Contains("LoadScene: TournamentsMenu")));
        Assert.False(ObscuredPrefs.GetBool("IsTournamentActive"));
        Assert.Equal("TournamentsMenu", Engine.SceneName);
    }
}

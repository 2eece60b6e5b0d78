/*
 * Checks the tournament history list, as a lobby panel and as its own scene, against the server
 * data Play sets up: the rows, taking a waiting prize into the Credits pref, and the reloads that
 * follow. LobbyHistory opens the panel, optionally editing the server JSON first, and Row flattens
 * one row into a single string for the asserts.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class HistoryTests
{
    static CTournamentHistoryPanel[] LobbyHistory(Action<JsonNode> _Edit = null)
    {
        Play.ToLobby(_Edit);
        Play.Do("call MenuControllerScript.ShowPanel 2", "wait 0.3", "call MenuControllerScript.ShowPanel 3", "wait 0.3");
        return Host.Find<TournamentHistoryControllerScript>().HistoryPage.content.Rows<CTournamentHistoryPanel>();
    }

    /// <summary>
    /// A hidden PrizeText is written as [Take], meaning a prize still waits; once the prize is
    /// taken, the amount shows in its place.
    /// </summary>
    static string Row(CTournamentHistoryPanel _Row)
    {
        return string.Join(" ", _Row.NmeText.text, _Row.DateText.text, _Row.PlaceText.text, _Row.PrizeText.gameObject.activeSelf ? _Row.PrizeText.text : "[Take]");
    }

    [Fact]
    public void HistoryPanelListsMatchesCompletesAndTakesPrizes()
    {
        CTournamentHistoryPanel[] Rows = LobbyHistory();

        // The pending match shows a countdown where the prize goes. Showing the list sends a
        // completion request for M3 and none for M4.
        Assert.Equal(new[] { "Big League 2026-12-18 Pending 00:29", "Fast Spin 2026-12-17 1 [Take]", "Fast Spin 2026-12-01 2 300" }, Rows.Select(Row));
        Assert.True(Play.Logged("USER_MATCH_COMPLETE ID=M3"));
        Assert.False(Play.Logged("ID=M4"));

        // Counted first, so the later checks see only new match-data requests: the take adds one,
        // and 30 seconds of waiting adds one more.
        int Requests = Play.Count("USER_MATCH_GET_DATA");
        Play.Do("call CTournamentHistoryPanel:1.OnTakePrizeButtonClick", "wait 0.2");
        Assert.True(Play.Logged("USER_MATCH_GIVE_PRIZE Prize=750 Place=1 ID=M2"));
        // 1750 is the starting 1000 plus the 750 prize; the menu writes it with a thousands
        // separator.
        Assert.Equal(1750, ObscuredPrefs.GetInt("Credits"));
        Assert.Equal("1,750", Host.Find<MenuControllerScript>().CreditsText.text);
        Assert.Equal("Fast Spin 2026-12-17 1 750", Row(Rows[1]));
        Assert.Equal(Requests + 1, Play.Count("USER_MATCH_GET_DATA"));

        Host.Wait(30);
        Assert.Equal(Requests + 2, Play.Count("USER_MATCH_GET_DATA"));
    }

    [Fact]
    public void AFailedMatchRequestLeavesOnlyThatMatchOutOfBothLists()
    {
        // When GET_MATCH_DATA answers with an error, only the pending row and the place-2 row
        // remain, and the history scene shows the same two.
        Assert.Equal(new[] { "Pending", "2" }, LobbyHistory(x => x["events"]["GET_MATCH_DATA"] = JsonNode.Parse("{\"error\":\"timeout\"}")).Select(x => x.PlaceText.text));
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentsMenu.OnHistoryButtonClick", "wait 0.3");
        Assert.Equal(2, Host.Find<CTournamentHistory>().HistoryPage.content.Rows<CTournamentHistoryPanel>().Length);
    }

    /// <summary>
    /// Each case sets the players of the second row's match; the guest is Guest 7 with an empty
    /// FBID. No players gives place 1 and 500, topping two players gives 625, second of three gives
    /// 375, and fourth of four gives 0 with no Take button.
    /// </summary>
    [Theory]
    [InlineData("[]", "1 [Take]", 500)]
    [InlineData("[{\"PlayerName\":\"Guest 7\",\"PlayerFBID\":\"\",\"PlayerScore\":9},{\"PlayerName\":\"Ann\",\"PlayerFBID\":\"fb2\",\"PlayerScore\":1}]", "1 [Take]", 625)]
    [InlineData("[{\"PlayerName\":\"Ann\",\"PlayerFBID\":\"fb2\",\"PlayerScore\":9},{\"PlayerName\":\"Guest 7\",\"PlayerFBID\":\"\",\"PlayerScore\":8},{\"PlayerName\":\"Bob\",\"PlayerFBID\":\"fb3\",\"PlayerScore\":7}]", "2 [Take]", 375)]
    [InlineData("[{\"PlayerName\":\"A\",\"PlayerFBID\":\"a\",\"PlayerScore\":9},{\"PlayerName\":\"B\",\"PlayerFBID\":\"b\",\"PlayerScore\":8},{\"PlayerName\":\"C\",\"PlayerFBID\":\"c\",\"PlayerScore\":7},{\"PlayerName\":\"Guest 7\",\"PlayerFBID\":\"\",\"PlayerScore\":1}]", "4 0", 0)]
    public void PlaceAndPrizeFollowThePlayersAndThePool(string _Players, string _Shown, int _Prize)
    {
        CTournamentHistoryPanel Row = LobbyHistory(x => x["events"]["GET_MATCH_DATA"]["Players"] = JsonNode.Parse(_Players))[1];

        Assert.EndsWith(_Shown, HistoryTests.Row(Row));
        // A zero prize is taken at once.
        Assert.Equal(_Prize == 0, Play.Logged("USER_MATCH_GIVE_PRIZE Prize=0"));
        // Taking adds the prize to the starting 1000, as in 1000 + 625 = 1625.
        if (_Prize > 0)
        {
            Play.Do("call CTournamentHistoryPanel:1.OnTakePrizeButtonClick", "wait 0.2");
            Assert.Equal(1000 + _Prize, ObscuredPrefs.GetInt("Credits"));
        }
    }

    [Fact]
    public void HistoryScreenRowsTakeCountsUpAndCountdownReloads()
    {
        Play.ToLobby();
        Play.Do("call MenuControllerScript.SceneButtonPressed TournamentsMenu", "wait 0.3", "call CTournamentsMenu.OnHistoryButtonClick", "wait 0.3");
        Assert.Equal("TournamentsHistory", Engine.SceneName);
        CTournamentHistory Screen = Host.Find<CTournamentHistory>();
        CTournamentHistoryPanel[] Rows = Screen.HistoryPage.content.Rows<CTournamentHistoryPanel>();
        Assert.Equal(new[] { "Big League 2026-12-18 Pending 00:29", "Fast Spin 2026-12-17 1 [Take]", "Fast Spin 2026-12-01 2 300" }, Rows.Select(Row));
        // Rows sit 80 units apart, going down from y = -70.
        Assert.Equal(new[] { -70f, -150f, -230f }, Rows.Select(x => x.transform.localPosition.y));

        Play.Do("call CTournamentHistoryPanel:1.OnTakePrizeButtonClick");
        Assert.True(Play.Logged("USER_MATCH_GIVE_PRIZE Prize=750 Place=1 ID=M2") && Play.Logged("Sound: Take"));
        Assert.Equal(1750, ObscuredPrefs.GetInt("Credits"));
        // The pref already holds 1750 while the screen's own counter climbs from 1000; it reaches
        // 1750, written without a separator, by 1.2 s.
        Host.Wait(0.2f);
        string Counting = Screen.UserCreditsText.text;
        Assert.True(int.Parse(Counting) > 1000 && int.Parse(Counting) < 1750);
        Host.Wait(1);
        Assert.Equal("1750", Screen.UserCreditsText.text);

        int Requests = Play.Count("USER_MATCH_GET_DATA");
        Host.Wait(30);
        Assert.Equal(Requests + 1, Play.Count("USER_MATCH_GET_DATA"));

        // The exit handler is called by its name as spelled; a second later the tournaments menu
        // scene is back.
        Play.Do("call CTournamentHistory.OnExitButtonCkick", "wait 1");
        Assert.Equal("TournamentsMenu", Engine.SceneName);
    }
}

/*
 * Runs whole game flows through the Game and Server harness: winning, dealing a new game,
 * restarting, leaving through the menu and resuming, and saving and loading a layout. Each test
 * first writes a saved state with Layout or preferences, then starts a scene and runs scripted
 * commands. It then compares the whole table, label texts, stored preferences or the deals the
 * server received. All joins every pile in one fixed order, so two table states compare as single
 * strings.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class GameFlowTests
{
    /// <summary>
    /// A small table: two face-down stock cards, three columns, and Col4 to Col7 and the
    /// foundations empty.
    /// </summary>
    static readonly string[] Piles = { "Deck: 405 406", "Col1: 302 *112", "Col2: 203 *311", "Col3: *214" };

    /// <summary>
    /// Order is Deck, Deck1, Top1 to Top4, then Col1 to Col7, with '|' between piles, so an empty
    /// pile shows as an empty field.
    /// </summary>
    static string All()
    {
        return string.Join("|", "Decks/Deck Decks/Deck1 Top/Top1 Top/Top2 Top/Top3 Top/Top4 Columns/Col1 Columns/Col2 Columns/Col3 Columns/Col4 Columns/Col5 Columns/Col6 Columns/Col7".Split(' ').Select(Game.Pile));
    }

    // The win move is step 1: the result box and minGameSteps must count it. A restart first must not make the win count twice.
    [Fact]
    public void J17_WinShowsResultSavesStatisticsAndSendsOwnDeal()
    {
        foreach (int fromServer in new[] { 0, 1 })
        {
            using (Server server = new Server())
            using (Game game = new Game())
            {
                // Builds a foundation of face-up cards starting with the 14 and then n values from
                // 2: Top(4, 11) gives *414 *402 ... *412, twelve cards, leaving 413 in Col1 as the
                // only card not yet home.
                string Top(int s, int n) => "Top" + s + ": " + string.Join(" ", new[] { 14 }.Concat(Enumerable.Range(2, n)).Select(v => "*" + (s * 100 + v)));
                game.Layout(Top(1, 12), Top(2, 12), Top(3, 12), Top(4, 11), "Col1: *413");
                foreach (string key in new[] { "LastState", "CurrentState" })
                {
                    // Layout always writes "server":0, so this rewrites both saved states to mark
                    // the deal as the player's own (0) or as one from the server (1).
                    game.Prefs(key, PlayerPrefs.GetString(key).Replace("\"server\":0", "\"server\":" + fromServer));
                }
                game.Start("Splash", server.ConfigUrl).Do("wait 3", "click MainScene OnStartButtonClick", "wait 3", "click Solitaire onRestartGameClick", "wait 2", "drag Card413 Top/Top4", "wait 1");
                // The 00:03 and minGameTime 3 match the 2 + 1 seconds waited after the restart.
                Assert.Equal(new[] { "1", "1", "00:03", "10", "0" }, new[] { "txtStepsVal", "txtStepsValue", "txtTimeValue", "txtScoreValue", "txtRecordValue" }.Select(Game.Text));
                Assert.Equal(new[] { 1, 3, 1, 10 }, new[] { "winGamesCount", "minGameTime", "minGameSteps", "gameRecord" }.Select(k => PlayerPrefs.GetInt(k)));
                Assert.Equal("", PlayerPrefs.GetString("LastState"));
                string sent = Path.Combine(server.Folder, "received", "deal-1.json");
                // Splitting on the marker gives one more piece than it occurs, so 2 means exactly
                // one deal was received for an own deal, and 1 means none was sent for a server
                // deal.
                Assert.Equal(fromServer == 0 ? 2 : 1, server.Output.Split("received deal").Length);
                // For an own deal, the file the server stored must equal CurrentState as JSON;
                // DeepEquals compares structure, so key order and spacing do not matter.
                Assert.True(fromServer == 1 || JsonNode.DeepEquals(JsonNode.Parse(PlayerPrefs.GetString("CurrentState")), JsonNode.Parse(File.ReadAllText(sent))));
            }
        }
    }

    [Fact]
    public void J19_NewGameDealsRandomOrServerDeal()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            game.Start("Klondike").Do("wait 3", "click Solitaire onNewGameClick", "wait 1");
            Assert.True(Game.Find<DialogBox>("NewGameBox").isVisible);
            // A random deal with the switch off, and with it on while no deal is cached.
            foreach (int on in new[] { 0, 1 })
            {
                game.Prefs("WinSwitch", on).Do("click Solitaire onNewGameDialogClick", "wait 3");
                // Stars are dropped to compare card codes only, and empty fields come from empty
                // piles ("||"), so they are removed before counting.
                string[] cards = All().Replace("*", "").Split(' ', '|').Where(c => c != "").ToArray();
                Assert.Equal(52, cards.Distinct().Count());
                Assert.Equal(52, cards.Length);
            }
            Assert.Contains("call showInterstitialForScene: game", game.Log);
            // A cached deal after a game left through Menu with steps made: it starts clean and restarts as itself.
            game.Start("Splash", server.ConfigUrl).Do("wait 3").Prefs("WinSwitch", 1).Do("click MainScene OnStartButtonClick", "wait 3", "tap Decks/Deck", "wait 3", "click Solitaire onMenuClick", "wait 2");
            game.Do("click MainScene OnStartButtonClick", "wait 1", "click Solitaire onNewGameClick", "wait 1", "click Solitaire onNewGameDialogClick", "wait 1");
            // The cached deal as first laid out, used below to check that undo and restart give
            // the same table.
            string deal = All();
            Assert.Equal("0 0 00:00", string.Join(" ", new[] { "txtStepsVal", "txtScoreVal", "txtTimeVal" }.Select(Game.Text)));
            // Undo on a fresh deal has no step to revert and must leave the table as dealt.
            game.Do("click Solitaire onUndoClick", "wait 1");
            Assert.Equal(deal, All());
            game.Do("tap Decks/Deck", "wait 1", "click Solitaire onRestartGameClick", "wait 1");
            Assert.Equal(deal, All());
            // Skip(6) drops the stock, waste and four foundations, leaving Col1 to Col7, which
            // must match one of two fixed layouts instead of a random one.
            Assert.Contains(string.Join("|", All().Split('|').Skip(6)), new[]
            {
                "*212|402 *204|104 111 *312|214 206 110 *207|109 412 102 311 *403|307 413 414 304 308 *210|108 103 306 205 113 202 *310",
                "*204|108 *114|213 309 *407|109 406 203 *408|105 305 307 402 *113|202 413 112 211 310 *306|104 308 214 403 311 205 *313"
            });
        }
    }

    [Fact]
    public void J20_RestartLaysOutTheFirstLayoutAgain()
    {
        using (Game game = new Game())
        {
            game.Layout(Piles).Start("Klondike").Do("wait 1");
            string first = All();
            // The drag and the stock tap both change the table; the restart must discard them and
            // lay out the first layout again.
            game.Do("drag Card311 Card112", "wait 1", "tap Decks/Deck", "wait 1", "click Solitaire onRestartGameClick", "wait 1");
            Assert.Equal(first, All());
            Assert.Equal("0 0", Game.Text("txtStepsVal") + " " + Game.Text("txtScoreVal"));
        }
    }

    [Fact]
    public void J21_MenuSavesGameAndNextStartRestoresIt()
    {
        using (Game game = new Game())
        {
            game.Layout(Piles).Start("Klondike").Do("wait 1", "tap Decks/Deck", "wait 1", "drag Card311 Card112", "wait 4");
            string piles = All();
            game.Do("click Solitaire onMenuClick", "wait 2");
            Assert.NotNull(Game.Find<MainScene>("MainScene"));
            Assert.DoesNotContain("", new[] { "LastState", "History" }.Select(k => PlayerPrefs.GetString(k)));
            // Timer 6 is the 1 + 1 + 4 seconds waited before Menu.
            Assert.Equal("5 6", PlayerPrefs.GetInt("Score") + " " + PlayerPrefs.GetInt("Timer"));
            game.Do("click MainScene OnStartButtonClick", "wait 1");
            Assert.Equal(piles, All());
            Assert.Equal("5 00:06", Game.Text("txtScoreVal") + " " + Game.Text("txtTimeVal"));
            // The restored history still holds the drag, so undo reverts it and its score, even
            // after the scene was left and reloaded.
            game.Do("click Solitaire onUndoClick", "wait 1");
            Assert.Equal("302 *112", Game.Pile("Columns/Col1"));
            Assert.Equal("203 *311", Game.Pile("Columns/Col2"));
            Assert.Equal("0", Game.Text("txtScoreVal"));
        }
    }

    [Fact]
    public void J24_SavedLayoutIsLaidOutAgain()
    {
        using (Game game = new Game())
        {
            game.Layout(Piles).Start("Klondike").Do("wait 1", "drag Card311 Card112", "wait 1", "click Solitaire onSaveRaskladClick");
            string saved = All();
            // Later moves, a stock tap and an ace to a foundation, are replaced by loading the
            // saved layout.
            game.Do("tap Decks/Deck", "wait 1", "drag Card214 Top/Top1", "wait 1", "click Solitaire onLoadRaskladClick", "wait 1");
            Assert.Equal(saved, All());
        }
    }
}

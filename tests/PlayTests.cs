/*
 * Tests the card rules and counters in play. Each test lays out a table with Game.Layout or deals
 * a fresh one, then taps and drags cards. It reads piles bottom to top, face-up cards marked *,
 * and checks the step, score and time labels. Cards are coded as suit × 100 + value, with values 2
 * to 14 for suits 1 to 4, as the 52-card check below lists them. In these layouts, 14 is laid
 * first on a foundation and 13 alone goes to an empty column.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PlayTests
{
    [Fact]
    public void J10_FreshStartDeals52Cards()
    {
        using (Game game = new Game())
        {
            // Counters and history a won game leaves behind (the win drops only LastState).
            game.Prefs("History", "[{\"value\":-1}]").Prefs("Score", 20).Prefs("Timer", 51).Start("Klondike").Do("wait 3", "click Solitaire onUndoClick", "wait 1");
            // Column n holds n − 1 face-down cards under one face-up card: Col3 reads "ddd ddd
            // *ddd".
            for (int n = 1; n <= 7; n++)
            {
                Assert.Matches("^(\\d{3} ){" + (n - 1) + "}\\*\\d{3}$", Game.Pile("Columns/Col" + n));
            }
            // The stock holds 24 face-down cards; with the 28 in the columns, that makes all 52.
            Assert.Matches("^\\d{3}( \\d{3}){23}$", Game.Pile("Decks/Deck"));
            // Collects every card on the table, stars removed; empty piles add nothing thanks to
            // RemoveEmptyEntries.
            string[] cards = new[] { "Decks/Deck", "Decks/Deck1", "Top/Top1", "Top/Top2", "Top/Top3", "Top/Top4" }.Concat(Enumerable.Range(1, 7).Select(n => "Columns/Col" + n)).SelectMany(p => Game.Pile(p).Split(' ', System.StringSplitOptions.RemoveEmptyEntries)).Select(c => c.TrimStart('*')).ToArray();
            // All 52 codes 102 to 414, each compared once, both sides sorted as strings.
            Assert.Equal(Enumerable.Range(1, 4).SelectMany(s => Enumerable.Range(2, 13).Select(v => (s * 100 + v).ToString())).OrderBy(c => c), cards.OrderBy(c => c));
            Assert.Equal("0", Game.Text("txtStepsVal"));
            Assert.Equal("0", Game.Text("txtScoreVal"));
            // The seconds may run from 0 to 3, since the test waited 3 seconds before reading.
            Assert.Matches("^00:0[0-3]$", Game.Text("txtTimeVal"));
            Assert.Equal("Победа", Game.Text("txtModeLabel"));
        }
    }

    [Fact]
    public void J10_SavedGameRestoredWithHistoryScoreTime()
    {
        using (Game game = new Game())
        {
            // The given Score and Timer are what the resumed game starts from.
            game.Layout("Col1: 302 *112", "Col2: 405 *311").Prefs("Score", 40).Prefs("Timer", 125).Start("Klondike");
            game.Do("wait 1", "drag Card311 Card112", "wait 1", "click Solitaire onMenuClick", "wait 1", "click MainScene OnStartButtonClick", "wait 1");
            Assert.Equal("302 *112 *311", Game.Pile("Columns/Col1"));
            Assert.Equal("*405", Game.Pile("Columns/Col2"));
            Assert.Equal("1", Game.Text("txtStepsVal"));
            // 40 + 5 for the card 405 turned face up when 311 left Col2.
            Assert.Equal("45", Game.Text("txtScoreVal"));
            // 02:07 is the 125 stored seconds plus the 2 seconds waited before Menu.
            Assert.Equal("02:07", Game.Text("txtTimeVal"));
            game.Do("click Solitaire onUndoClick", "wait 1");
            // Undo puts 311 back and turns 405 face down again, restoring the score to 40 and the
            // steps to 0.
            Assert.Equal("405 *311", Game.Pile("Columns/Col2"));
            Assert.Equal("40", Game.Text("txtScoreVal"));
            Assert.Equal("0", Game.Text("txtStepsVal"));
        }
    }

    [Fact]
    public void J11_StockTurnsTopCardToWaste()
    {
        using (Game game = new Game())
        {
            // 406 is the top of the stock, so the first tap turns it face up onto the waste.
            game.Layout("Deck: 405 406", "Col1: *311").Start("Klondike").Do("wait 1", "tap Decks/Deck", "wait 1");
            Assert.Equal("405", Game.Pile("Decks/Deck"));
            Assert.Equal("*406", Game.Pile("Decks/Deck1"));
            Assert.Equal("1", Game.Text("txtStepsVal"));
            // The second tap turns 405 over; the third, on an empty stock, turns the waste back
            // into the stock.
            game.Do("tap Decks/Deck", "wait 1", "tap Decks/Deck", "wait 1");
            // After the recycle, the stock is face down again in its first order, 405 then 406,
            // and each of the three taps counted as a step.
            Assert.Equal("405 406", Game.Pile("Decks/Deck"));
            Assert.Equal("", Game.Pile("Decks/Deck1"));
            Assert.Equal("3", Game.Text("txtStepsVal"));
        }
    }

    [Fact]
    public void J12_DragMovesStackOrSendsBack()
    {
        using (Game game = new Game())
        {
            // Dragging 311 carries 210, which lies on it, so both end up on 112.
            game.Layout("Col1: 302 *112", "Col2: 405 *311 *210").Start("Klondike").Do("wait 1", "drag Card311 Card112", "wait 1");
            Assert.Equal("302 *112 *311 *210", Game.Pile("Columns/Col1"));
            Assert.Equal("*405", Game.Pile("Columns/Col2"));
            // 405 does not fit on 210 and returns to Col2 without changing either column.
            game.Do("drag Card405 Card210", "wait 1");
            Assert.Equal("*405", Game.Pile("Columns/Col2"));
            Assert.Equal("302 *112 *311 *210", Game.Pile("Columns/Col1"));
        }
    }

    [Fact]
    public void J13_TapMovesToFirstHintOrShakes()
    {
        using (Game game = new Game())
        {
            // 210 could go onto 311 in Col1 or 411 in Col2.
            game.Layout("Col1: *311", "Col2: *411", "Col3: 405 *210", "Col4: *305").Start("Klondike").Do("wait 1", "tap Card210", "wait 1");
            // The tap took the first place, Col1, and turned 405 face up in Col3.
            Assert.Equal("*311 *210", Game.Pile("Columns/Col1"));
            Assert.Equal("*411", Game.Pile("Columns/Col2"));
            Assert.Equal("*405", Game.Pile("Columns/Col3"));
            Assert.DoesNotContain("sfx_shake", game.Log);
            // 305 has nowhere to go, so the tap plays the shake sound and leaves it in place.
            game.Do("tap Card305", "wait 1");
            Assert.Contains("[sound] sfx_shake", game.Log);
            Assert.Equal("*305", Game.Pile("Columns/Col4"));
        }
    }

    [Fact]
    public void J14_UndoRevertsMoveAndRecycle()
    {
        using (Game game = new Game())
        {
            // 114 is the top of the waste, 406 under it, and the stock starts empty.
            game.Layout("Deck1: *406 *114", "Col1: 302 *112", "Col2: 405 *311").Prefs("Score", 50).Start("Klondike").Do("wait 1", "drag Card311 Card112", "wait 1");
            Assert.Equal("55", Game.Text("txtScoreVal"));
            game.Do("click Solitaire onUndoClick", "wait 1");
            Assert.Equal("302 *112", Game.Pile("Columns/Col1"));
            Assert.Equal("405 *311", Game.Pile("Columns/Col2"));
            Assert.Equal("50", Game.Text("txtScoreVal"));
            Assert.Equal("0", Game.Text("txtStepsVal"));
            // Tapping the empty stock turns the waste over: bottom to top it becomes 114 406, face
            // down.
            game.Do("tap Decks/Deck", "wait 1");
            Assert.Equal("114 406", Game.Pile("Decks/Deck"));
            game.Do("click Solitaire onUndoClick", "wait 1");
            Assert.Equal("", Game.Pile("Decks/Deck"));
            // Undo brings the waste back face up with 114 on top, and the recycle step no longer
            // counts.
            Assert.Equal("*406 *114", Game.Pile("Decks/Deck1"));
            Assert.Equal("0", Game.Text("txtStepsVal"));
            // The waste is back as it was: its top card plays again.
            game.Do("tap Card114", "wait 1");
            Assert.Equal("*114", Game.Pile("Top/Top1"));
        }
    }

    [Fact]
    public void J15_HintsShownInTurn()
    {
        using (Game game = new Game())
        {
            // Three moves exist: 210 onto 311, 114 to a foundation, and 405 from stock to waste.
            game.Layout("Deck: 405", "Col1: *311", "Col2: *210", "Col3: *114").Start("Klondike").Do("wait 1", "click Solitaire onHintClick", "wait 1");
            string[] shown = { "Card210->Card311", "Card114->Top1", "Card405->Deck1" };
            // Right after the click, only the first hint has been shown.
            Assert.Equal(shown.Take(1), Regex.Matches(game.Log, "HintItem.show (\\S+)").Select(m => m.Groups[1].Value));
            // The next hint follows half a second later.
            game.Do("wait 0.5");
            Assert.Equal(shown.Take(2), Regex.Matches(game.Log, "HintItem.show (\\S+)").Select(m => m.Groups[1].Value));
            // With no move left, the stock move is shown.
            game.Do("wait 3", "drag Card210 Card311", "tap Card114", "wait 1", "click Solitaire onHintClick", "wait 3");
            // After the two board moves only the stock move was left, so the log now ends with the
            // third hint.
            Assert.Equal(shown, Regex.Matches(game.Log, "HintItem.show (\\S+)").Select(m => m.Groups[1].Value));
        }
    }

    [Fact]
    public void J16_AutoCompleteFillsFoundations()
    {
        using (Game game = new Game())
        {
            // The foundations lack only the 13s and 312, 313 and 412. Col2 still has 213 face
            // down, so the game does not count as fully open.
            game.Layout("Deck1: *412", "Top1: *114 *102 *103 *104 *105 *106 *107 *108 *109 *110 *111 *112", "Top2: *214 *202 *203 *204 *205 *206 *207 *208 *209 *210 *211 *212",
                "Top3: *314 *302 *303 *304 *305 *306 *307 *308 *309 *310 *311", "Top4: *414 *402 *403 *404 *405 *406 *407 *408 *409 *410 *411",
                "Col1: *113", "Col2: 213 *312", "Col3: *313", "Col4: *413").Start("Klondike").Do("wait 1", "drag Card412 Top/Top4", "wait 1");
            // Placing 412 leaves 213 face down, so no AutoCompete button appears yet.
            Assert.Null(GameObject.Find("AutoCompete"));
            // Turning up the last face-down card of the resumed game offers the button.
            game.Do("drag Card312 Card113", "wait 1");
            Assert.NotNull(GameObject.Find("AutoCompete"));
            game.Do("click Solitaire onAutoCompeteClick", "wait 3");
            Assert.Equal("", string.Concat(Enumerable.Range(1, 4).Select(n => Game.Pile("Columns/Col" + n))));
            // Each foundation now ends with its 13, so auto-complete placed 312 before 313 on
            // Top3.
            Assert.All(Enumerable.Range(1, 4), n => Assert.EndsWith("*" + n + "13", Game.Pile("Top/Top" + n)));
        }
    }

    [Fact]
    public void J12_DropRules()
    {
        using (Game game = new Game())
        {
            string[] piles = { "Top/Top1", "Columns/Col1", "Columns/Col2", "Columns/Col3", "Columns/Col4", "Columns/Col5", "Columns/Col6" };
            // Col5 is left empty for the king test, and 102 waits to go onto the ace in Top1.
            game.Layout("Top1: *114", "Col1: *111", "Col2: *210", "Col3: *214", "Col4: *313", "Col6: *102").Start("Klondike");
            // Red on red, a king on an ace in a column, a non-king to an empty column: all go back.
            game.Do("wait 1", "drag Card210 Card111", "wait 1", "drag Card313 Card214", "wait 1", "drag Card210 Columns/Col5", "wait 1");
            Assert.Equal("*114|*111|*210|*214|*313||*102", string.Join("|", piles.Select(Game.Pile)));
            // A king to the empty Col5 and 102 onto the ace 114 are both accepted.
            game.Do("drag Card313 Columns/Col5", "wait 1", "drag Card102 Top/Top1", "wait 1");
            Assert.Equal("*114 *102|*111|*210|*214||*313|", string.Join("|", piles.Select(Game.Pile)));
        }
    }

    [Fact]
    public void J12_ScoringAndItsUndo()
    {
        // From 5: -15 foundation to column (stops at 0), +5 waste to column, +10 waste to foundation, +10 +5 column to foundation turning a card up, -15 back to a column; then undone one by one.
        using (Game game = new Game())
        {
            game.Layout("Deck1: *405 *114 *211", "Top2: *214 *202", "Col1: 302 *312", "Col3: 413 *102", "Col4: *303", "Col5: *403").Prefs("Score", 5).Start("Klondike").Do("wait 1");
            string[] moves = { "drag Card202 Card403", "drag Card211 Card312", "drag Card114 Top/Top1", "drag Card102 Top/Top1", "drag Card102 Card303" };
            // Scores after each move, in order: 5 − 15 stops at 0, then +5 = 5, +10 = 15, +10 + 5
            // = 30, and −15 = 15.
            string[] scores = { "0", "5", "15", "30", "15" };
            for (int i = 0; i < 5; i++)
            {
                game.Do(moves[i], "wait 1");
                Assert.Equal(scores[i], Game.Text("txtScoreVal"));
            }
            // i runs 3, 2, 1, 0, −1, expecting 30, 15, 5, 0 and then the starting 5; undoing the
            // clipped −15 gives 5, not 20.
            for (int i = 3; i >= -1; i--)
            {
                game.Do("click Solitaire onUndoClick", "wait 1");
                Assert.Equal(i < 0 ? "5" : scores[i], Game.Text("txtScoreVal"));
            }
        }
    }

    [Fact]
    public void J10_TimerLabelPastAnHour()
    {
        // 3725 seconds is 1 h 2 min 5 s, shown as 01:02:05; from one hour on, the label has three
        // fields.
        foreach ((int time, string text) in new[] { (3725, "01:02:05"), (3600, "01:00:00") })
        {
            using (Game game = new Game())
            {
                game.Layout("Col1: *311").Prefs("Timer", time).Start("Klondike").Do("wait 1");
                Assert.Equal(text, Game.Text("txtTimeVal"));
            }
        }
    }
}

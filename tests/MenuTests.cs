/*
 * Tests the menu scene, its dialog boxes and settings, quitting, statistics, the in-game Escape
 * key and bottom bar, and the result box of the Test scene. Each test builds a Game, and a Server
 * where the config must load. It sets preferences or a layout, starts a scene and runs commands.
 * It then checks which boxes are visible, label texts, stored preferences and lines in the game's
 * log. Vis treats a box that is not found as hidden.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static bool Vis(string box)
    {
        return Game.Find<DialogBox>(box)?.isVisible == true;
    }

    [Fact]
    public void J6_MainMenuBoxesEscapeStartAndAdsOnce()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            // The rules box is not visible straight after the click, only after a further second.
            game.Layout("Col1: *313", "Col2: *112").Start("Main", server.ConfigUrl).Do("wait 1", "click MainScene OnRulesButtonClick");
            Assert.False(Vis("RulesBox"));
            game.Do("wait 1");
            Assert.True(Vis("RulesBox"));
            // Escape closes the open rules box, after which the settings box can be opened.
            game.Do("key Escape", "wait 1", "click MainScene OnSettingsButtonClick", "wait 1");
            Assert.False(Vis("RulesBox"));
            Assert.True(Vis("SettingsBox"));
            game.Do("key Escape", "wait 1");
            Assert.False(Vis("SettingsBox"));
            Assert.False(Vis("QuitBox"));
            // With no box left open, a second Escape opens the quit box.
            game.Do("key Escape", "wait 1");
            Assert.True(Vis("QuitBox"));
            // Start still works while the quit box is shown.
            game.Do("click MainScene OnStartButtonClick", "wait 1");
            Assert.NotNull(Game.Find<Solitaire>("Solitaire"));
            // The config arrives after the first Main's Start: ads are set up on the way back, and not again.
            game.Do("click Solitaire onMenuClick", "wait 1", "click MainScene OnStartButtonClick", "wait 1", "click Solitaire onMenuClick", "wait 1");
            Assert.NotNull(Game.Find<MainScene>("MainScene"));
            Assert.True(AdsManager.instance.isInitialized);
            // MobileAds.Initialize must appear exactly once in the log, although the menu is
            // entered three times.
            Assert.Single(Regex.Matches(game.Log, "AdMob MobileAds.Initialize"));
            // The test banner is loaded exactly twice over the whole run.
            Assert.Equal(2, Regex.Matches(game.Log, "AdMob BannerView.LoadAd banner-test").Count);
        }
    }

    [Fact]
    public void J7_SettingsSwitchesSavedAndApplied()
    {
        // Each name maps to a preference named name + "Switch" and a settings handler "On" + name
        // + "Click".
        string[] names = { "Sound", "Music", "Win", "Screen", "Step" };
        using (Game game = new Game())
        {
            foreach (string name in names)
            {
                game.Prefs(name + "Switch", 0);
            }
            game.Start("Main").Do("wait 1", "click MainScene OnSettingsButtonClick", "wait 1");
            // The second AudioSource on AudioManager is the one checked as music.
            AudioSource music = GameObject.Find("AudioManager").GetComponents<AudioSource>()[1];
            foreach (int on in new[] { 1, 0 })
            {
                // Sound is switched first, so the button clicks after the mark already play, or do
                // not play, under the new sound setting.
                game.Do("click SettingsBox OnSoundClick");
                int mark = game.Log.Length;
                game.Do(names.Skip(1).Select(n => "click SettingsBox On" + n + "Click").Append("click MainScene OnRulesButtonClick").ToArray());
                // A default of -1 makes a switch that was never stored fail instead of reading as
                // 0.
                Assert.All(names, n => Assert.Equal(on, PlayerPrefs.GetInt(n + "Switch", -1)));
                Assert.Equal(on == 1, music.isPlaying);
                // The screen switch on keeps the screen awake (NeverSleep); off gives the system
                // setting back.
                Assert.Equal(on == 1 ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting, Screen.sleepTimeout);
                Assert.Equal(on == 1, game.Log.Substring(mark).Contains("[sound] sfx_button"));
            }
        }
    }

    [Fact]
    public void J7_WinAndStepSwitchesReadInGame()
    {
        foreach (int on in new[] { 1, 0 })
        {
            using (Game game = new Game())
            {
                // Both switches are set together; a tap on 112 moves it onto 313 only when they
                // are on.
                game.Prefs("WinSwitch", on).Prefs("StepSwitch", on).Layout("Col1: *313", "Col2: *112").Start("Klondike").Do("wait 1", "tap Card112", "wait 1");
                Assert.Equal(on == 1 ? "Победа" : "Случайный", Game.Text("txtModeLabel"));
                // With both on, Col1 gains *112 and Col2 is left empty; with both off, nothing
                // moves.
                Assert.Equal(on == 1 ? "*313 *112" : "*313", Game.Pile("Columns/Col1"));
                Assert.Equal(on == 1 ? "" : "*112", Game.Pile("Columns/Col2"));
            }
        }
    }

    [Fact]
    public void J8_QuitRunsListenersThenEnds()
    {
        using (Game game = new Game())
        {
            game.Start("Main").Do("wait 1", "key Escape", "wait 1");
            bool? quitting = null;
            // The handler records QuitRequested at the moment OnQuit fires, so the test sees
            // whether listeners ran before the quit was requested.
            Game.Find<QuitBox>("QuitBox").OnQuit += b => quitting = Player.QuitRequested;
            game.Do("click QuitBox onQuitClick");
            int length = game.Log.Length;
            game.Do("click MainScene OnStartButtonClick", "wait 1");
            // False here means the listener ran before the quit was requested; the next line shows
            // it was set afterwards.
            Assert.False(quitting);
            Assert.True(Player.QuitRequested);
            // After quitting, the Start click must print nothing and leave the scene as it is.
            Assert.Equal(length, game.Log.Length);
            Assert.NotNull(Game.Find<MainScene>("MainScene"));
        }
    }

    [Fact]
    public void J18_StatisticsShownAndReset()
    {
        string[] texts = { "txtWinGamesValue", "txtWinGamesProcValue", "txtTotalGamesValue", "txtMinGameTime", "txtMinGameSteps", "txtGameRecord" };
        using (Game game = new Game())
        {
            // A resumed game counts nothing, a restart one.
            game.Layout("Col1: *313", "Col2: *112").Start("Klondike").Do("wait 1", "click Solitaire onMenuClick", "wait 2", "click MainScene OnStartButtonClick", "wait 1");
            Assert.Equal(0, PlayerPrefs.GetInt("totalGamesCount"));
            game.Do("click Solitaire onRestartGameClick", "wait 1");
            Assert.Equal(1, PlayerPrefs.GetInt("totalGamesCount"));
            // Sets stored statistics directly, so the box shows fixed values.
            game.Prefs("winGamesCount", 1).Prefs("totalGamesCount", 4).Prefs("minGameTime", 125).Prefs("minGameSteps", 80).Prefs("gameRecord", 900);
            game.Do("click Solitaire onStatisticClick", "wait 1");
            Assert.True(Vis("StatisticsBox"));
            // 1 win of 4 games gives 25%, and 125 seconds shows as 02:05.
            Assert.Equal("1 25% 4 02:05 80 900", string.Join(" ", texts.Select(Game.Text)));
            // Zero games shows 0%.
            game.Do("click Solitaire onStatisticReset", "wait 1");
            Assert.Equal("0 0% 0 00:00 0 0", string.Join(" ", texts.Select(Game.Text)));
        }
    }

    [Fact]
    public void J22_InGameEscapeClosesBoxElseQuitBox()
    {
        using (Game game = new Game())
        {
            // Col1 and Col2 are given so the game resumes a layout instead of dealing.
            game.Layout("Col1: *313", "Col2: *112").Start("Klondike").Do("wait 1", "click Solitaire onNewGameClick", "wait 1");
            Assert.True(Vis("NewGameBox"));
            // Escape closes the open box and must not open the quit box as well.
            game.Do("key Escape", "wait 1");
            Assert.False(Vis("NewGameBox"));
            Assert.False(Vis("QuitBox"));
            game.Do("click Solitaire onStatisticClick", "wait 1", "key Escape", "wait 1");
            Assert.False(Vis("StatisticsBox"));
            Assert.False(Vis("QuitBox"));
            // Only with no box open does Escape bring up the quit box.
            game.Do("key Escape", "wait 1");
            Assert.True(Vis("QuitBox"));
        }
    }

    [Fact]
    public void J23_BottomBarSlidesAndBannerFollows()
    {
        using (Game game = new Game())
        {
            game.Layout("Col1: *313", "Col2: *112").Start("Klondike").Do("wait 1");
            Transform bar = GameObject.Find("BottomBox").transform;
            // Taken before the taps, so both the slide and the return can be measured against it.
            float y = bar.position.y;
            // The second tap comes during the slide and is dropped.
            game.Do("tap FreeSpace", "tap FreeSpace", "wait 1");
            // The first tap slides the bar down 165 units, and the last logged showBanner call is
            // True.
            Assert.Equal(y - 165f, bar.position.y);
            Assert.Equal("True", Regex.Matches(game.Log, @"call showBanner: (\w+)").Last().Groups[1].Value);
            game.Do("tap FreeSpace", "wait 1");
            Assert.Equal(y, bar.position.y);
            Assert.Equal("False", Regex.Matches(game.Log, @"call showBanner: (\w+)").Last().Groups[1].Value);
        }
    }

    [Fact]
    public void J25_ResultBoxCheckShowsSampleAndQuits()
    {
        using (Game game = new Game())
        {
            game.Start("Test").Do("wait 1");
            // The Test scene fills the result box with fixed sample values; this time is shown as
            // 5:45, not padded like the game labels.
            Assert.Equal("120 5:45 760 3509", string.Join(" ", new[] { "txtStepsValue", "txtTimeValue", "txtScoreValue", "txtRecordValue" }.Select(Game.Text)));
            Assert.NotNull(Game.Find<AudioManager>("AudioManager"));
            game.Do("click GameResultBox onCloseClick");
            // Closing removes the box's object, so Find returns null.
            Assert.Null(Game.Find<GameResultBox>("GameResultBox"));
            game.Do("click TestScene onQuitClick");
            Assert.True(Player.QuitRequested);
        }
    }
}

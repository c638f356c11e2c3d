/*
 * Integration tests that start the game from the Splash scene against a local HTTP server, then
 * check the game log, PlayerPrefs, files in the game's data folder and the server's request log.
 * Each test creates a new Server and Game in using blocks, so both are disposed when it ends.
 * Assertions read static singletons such as RemoteConfig.instance, RemoteAPI.instance and
 * AdsManager.instance once Start and Do have run. Tests that pass server.ConfigUrl get the remote
 * config; tests that omit it exercise the path where no config loads.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    /// <summary>
    /// With the screen, sound and music switches set to 0, two seconds on Splash restore the system
    /// sleep setting, mute sound, write WinSwitch, load the config and fetch the archive checksum;
    /// one more second reaches the main scene.
    /// </summary>
    [Fact]
    public void J1_SplashAppliesSwitchesAndGoesToMain()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            // NeverSleep is set first, so reading SystemSetting afterwards shows that Splash
            // changed the value.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            game.Prefs("ScreenSwitch", 0).Prefs("SoundSwitch", 0).Prefs("MusicSwitch", 0).Start("Splash", server.ConfigUrl).Do("wait 2");
            // Since SoundSwitch is 0, playing a sound afterwards must add no "[sound]" line to the
            // log.
            AudioManager.instance.PlaySound("sfx_button");
            Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
            Assert.DoesNotContain("[sound]", game.Log);
            // The default of -1 separates a key that was never written from a key that was written
            // as 0.
            Assert.Equal(0, PlayerPrefs.GetInt("WinSwitch", -1));
            Assert.Contains("OnConfigLoaded", game.Log);
            Assert.Equal(server.Url + "api/", RemoteAPI.instance.API_url);
            Assert.Contains("GET /raskladi/rasklads.zip.md5 200", server.Output);
            Assert.NotNull(Game.Find<SplashScene>("SplashScene"));
            game.Do("wait 1");
            Assert.NotNull(Game.Find<MainScene>("MainScene"));
        }
    }

    /// <summary>
    /// With useGDPR turned on and no consent stored, Splash tries to load a GDPR scene. The load
    /// fails, so the Splash scene stays up.
    /// </summary>
    [Fact]
    public void J1_GdprWithoutConsentTriesGdprScene()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            server.Config(c => c["useGDPR"] = true);
            // This test only holds when the system language is not Russian.
            Assert.NotEqual(SystemLanguage.Russian, Application.systemLanguage);
            game.Start("Splash", server.ConfigUrl).Do("wait 3");
            Assert.True(AdsManager.instance.useGDPR);
            Assert.Contains("Scene 'GDPR' couldn't be loaded", game.Log);
            Assert.NotNull(Game.Find<SplashScene>("SplashScene"));
        }
    }

    [Fact]
    public void J2_RemoteConfigLoadedOrErrorReported()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            game.Start("Splash", server.ConfigUrl).Do("wait 1");
            Assert.Equal(server.Url + "api/", RemoteConfig.instance.config.GetField("api").str);
            Assert.Equal(2, RemoteConfig.instance.config.GetField("adCounter").i);
            // A second start without a config URL leaves config null and logs the error callback,
            // even after the earlier successful load in the same Game.
            game.Start("Splash").Do("wait 1");
            Assert.Null(RemoteConfig.instance.config);
            Assert.Contains("OnErrorLoaded", game.Log);
        }
    }

    [Fact]
    public void J3_DealsArchiveCachedOnceUntilMd5Changes()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            game.Start("Splash", server.ConfigUrl).Do("wait 1");
            // list.res joins deal file names with a comma and a newline; sorting first makes the
            // check independent of file order.
            Assert.Equal(new[] { "deal1.zip", "deal2.zip" }, File.ReadAllText(Path.Combine(game.Data, "list.res")).Split(",\n").OrderBy(s => s));
            foreach (string deal in new[] { "deal1", "deal2" })
            {
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(game.Data, deal + ".zip")))
                {
                    // Every cached deal archive holds exactly one entry, named after the deal with
                    // a .json extension.
                    Assert.Equal(deal + ".json", zip.Entries.Single().FullName);
                }
            }
            Assert.Equal("rasklads.zip", PlayerPrefs.GetString("RaskladsKey"));
            Assert.Equal(File.ReadAllText(Path.Combine(server.Folder, "raskladi", "rasklads.zip.md5")), PlayerPrefs.GetString("ArchiveMD5"));
            // On a second start the checksum is fetched again (two requests), but the archive
            // itself is downloaded only once, because the stored MD5 still matches.
            game.Start("Splash", server.ConfigUrl).Do("wait 1");
            Assert.Equal(2, Regex.Matches(server.Output, "GET /raskladi/rasklads.zip.md5 200").Count);
            Assert.Single(Regex.Matches(server.Output, "GET /raskladi/rasklads.zip 200"));
        }
    }

    [Fact]
    public void J3_ArchiveEntriesOutsideCacheSkipped()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            string zip = Path.Combine(server.Folder, "raskladi", "rasklads.zip");
            // This path lies one folder above the data folder; it is deleted first, so a file left
            // by an earlier run cannot hide a write.
            string outside = Path.Combine(game.Data, "..", "outside.zip");
            File.Delete(zip);
            File.Delete(outside);
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The archive holds a normal deal, an entry whose name climbs out of the cache
                // folder, and a "next" entry whose value points outside it.
                foreach ((string name, string text) in new[] { ("deal3.json", "{\"server\":1}"), ("../outside.json", "{}"), ("next", "../x.zip") })
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    {
                        writer.Write(text);
                    }
                }
            }
            // The lowercase hex MD5 of the archive is written next to it, so the game accepts this
            // archive and stores this value.
            string md5 = Convert.ToHexString(MD5.HashData(File.ReadAllBytes(zip))).ToLowerInvariant();
            File.WriteAllText(zip + ".md5", md5);
            game.Start("Splash", server.ConfigUrl).Do("wait 1");
            Assert.True(File.Exists(Path.Combine(game.Data, "deal3.zip")));
            Assert.False(File.Exists(outside));
            // Only deal3 is cached and listed; RaskladsKey stays empty, so the outside "next"
            // value is not stored.
            Assert.Equal("deal3.zip", File.ReadAllText(Path.Combine(game.Data, "list.res")));
            Assert.Equal("", PlayerPrefs.GetString("RaskladsKey"));
            Assert.Equal(md5, PlayerPrefs.GetString("ArchiveMD5"));
        }
    }

    [Fact]
    public void J3_BadMd5OrNoServerCachesNothing()
    {
        // Two runs. In the first the checksum does not match, so the archive is downloaded and
        // then thrown away. In the second the API points at a free port with no listener, which
        // gives a network error.
        foreach (bool badMd5 in new[] { true, false })
        {
            using (Server server = new Server())
            using (Game game = new Game())
            {
                if (badMd5)
                {
                    File.WriteAllText(Path.Combine(server.Folder, "raskladi", "rasklads.zip.md5"), "0123456789abcdef0123456789abcdef");
                }
                else
                {
                    server.Config(c => c["api"] = "http://127.0.0.1:" + Server.FreePort() + "/api/");
                }
                game.Start("Splash", server.ConfigUrl).Do("wait 1");
                Assert.Contains(badMd5 ? "GET /raskladi/rasklads.zip 200" : "Network error", badMd5 ? server.Output : game.Log);
                Assert.DoesNotContain("Exception", game.Log);
                // After either failure the data folder holds nothing but PlayerPrefs.json, so no
                // deal or list file is kept.
                Assert.Equal(new[] { "PlayerPrefs.json" }, Directory.GetFiles(game.Data).Select(Path.GetFileName));
                Assert.Equal("", PlayerPrefs.GetString("ArchiveMD5"));
            }
        }
    }

    [Fact]
    public void J4_RandomCachedDealOrNull()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            // Without a config nothing is cached, so no deal can be picked.
            game.Start("Splash").Do("wait 1");
            Assert.Null(RemoteAPI.instance.loadRandomRasklad());
            // An archive that held only "next" leaves an empty list file.
            File.WriteAllText(Path.Combine(game.Data, "list.res"), "");
            Assert.Null(RemoteAPI.instance.loadRandomRasklad());
            // Starting with the config downloads the archive; the picked deal is returned as its
            // JSON text.
            game.Start("Splash", server.ConfigUrl).Do("wait 1");
            Assert.EndsWith("\"server\":1}", RemoteAPI.instance.loadRandomRasklad());
            RemoteAPI.instance.printRaskladsStats();
            // The stats line counts both deals from the default archive.
            Assert.Contains("Total rasklads: 2", game.Log);
        }
    }

    [Fact]
    public void J5_WonDealSentToServer()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            game.Start("Splash", server.ConfigUrl).Do("wait 1");
            long code = 0;
            // The handler records the HTTP code of the upload; the one-second wait gives the
            // request time to finish.
            RemoteAPI.instance.OnPutReady += r => code = r.responseCode;
            RemoteAPI.instance.sendRasklad(new JSONObject("{\"top\":[null],\"server\":0}"));
            game.Do("wait 1");
            Assert.Equal(200, code);
            // The server saves the body it receives unchanged, under a sequential name starting at
            // deal-1.json.
            Assert.Equal("{\"top\":[null],\"server\":0}", File.ReadAllText(Path.Combine(server.Folder, "received", "deal-1.json")));
        }
    }

    [Fact]
    public void J9_AdsFromAddressBannersAndEveryNthInterstitial()
    {
        using (Server server = new Server())
        using (Game game = new Game())
        {
            // The adCounter pref starts at 5, and the scripted click runs AdsManager
            // initialisation.
            game.Prefs("adCounter", 5).Start("Splash", server.ConfigUrl).Do("click AdsManager Init", "wait 0.1");
            AdsManager ads = AdsManager.instance;
            Assert.True(ads.isInitialized);
            // The "game" scene loads no banner, while "main" loads the AdMob test banner.
            ads.showBannerForScene("game");
            Assert.DoesNotContain("BannerView.LoadAd", game.Log);
            ads.showBannerForScene("main");
            Assert.Contains("AdMob BannerView.LoadAd banner-test", game.Log);
            // The first interstitial call shows nothing and the second shows through both AdMob
            // and Appodeal; the pref rises by one per call, from 5 to 7.
            ads.showInterstitial();
            Assert.DoesNotContain("InterstitialAd.Show", game.Log);
            Assert.DoesNotContain("Appodeal.show", game.Log);
            ads.showInterstitial();
            Assert.Contains("AdMob InterstitialAd.Show interstitial-test", game.Log);
            Assert.Contains("Appodeal.show INTERSTITIAL", game.Log);
            Assert.Equal(7, PlayerPrefs.GetInt("adCounter"));
        }
    }

    [Fact]
    public void J9_AdsConfigInHandEveryCallShowOnLoadFallback()
    {
        // Starts Splash without a remote config, runs Init on an edited copy of www/config.json,
        // makes the given number of interstitial calls and returns the log.
        string Run(Action<JsonNode> change, int calls)
        {
            using (Game game = new Game())
            {
                game.Start("Splash");
                JsonNode config = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "www", "config.json")));
                change(config);
                AdsManager.instance.Init(new JSONObject(config.ToJsonString()));
                game.Do("wait 0.1");
                for (int i = 0; i < calls; i++)
                {
                    AdsManager.instance.showInterstitial();
                    game.Do("wait 0.1");
                }
                Assert.True(AdsManager.instance.isInitialized);
                return game.Log;
            }
        }
        // With adCounter at -1 every call shows; the multiline anchors count whole log lines, so
        // two calls give exactly two shows per network.
        string every = Run(c => c["adCounter"] = -1, 2);
        Assert.Equal(2, Regex.Matches(every, "^Appodeal.show INTERSTITIAL$", RegexOptions.Multiline).Count);
        Assert.Equal(2, Regex.Matches(every, "^AdMob InterstitialAd.Show interstitial-test$", RegexOptions.Multiline).Count);
        // With showOnLoad on and Appodeal off, AdMob shows an interstitial even with zero calls.
        Assert.Contains("AdMob InterstitialAd.Show interstitial-test", Run(c => { c["admob"]["interstitial"]["showOnLoad"] = true; c["appodeal"]["enabled"] = false; }, 0));
        // An empty AdMob id leaves Appodeal in charge, and the log follows its order: initialize,
        // set callbacks, then show with interstitial and non-skippable video types.
        Assert.Contains("Appodeal.initialize appodeal-test INTERSTITIAL|NON_SKIPPABLE_VIDEO\nAppodeal.setInterstitialCallbacks\nAppodeal.show INTERSTITIAL|NON_SKIPPABLE_VIDEO",
            Run(c => c["admob"]["interstitial"]["adMobId"] = "", 0));
    }
}

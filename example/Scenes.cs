// The engine's part that Unity's scene and prefab files play: the objects and inspector values
// that the scripts look up, built as plainly as they can be, and registered under their names.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every scene's objects and the card prefab, and hands the builders to Player by name.
/// Scripts reach these objects through GameObject.Find with the names and paths given here, such as
/// Decks/Deck, so renaming an object or a group breaks those lookups.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Canvas size. Every position below is an object's centre in these units; because the canvas
    /// is centred at (Width / 2, Height / 2), (0, 0) is its lower-left corner.
    /// </summary>
    public const float Width = 1000f;
    public const float Height = 1500f;
    /// <summary>
    /// Piles and the prefab share this size, so a card moved to a pile's own position covers it
    /// exactly.
    /// </summary>
    public const float CardWidth = 100f;
    public const float CardHeight = 140f;

    public static void Register(string configUrl)
    {
        // Main and Klondike build the managers too, so either can be the first scene loaded, as
        // Program.Start allows.
        Player.RegisterScene("Splash", () => Splash(configUrl));
        Player.RegisterScene("Main", () => { Managers(configUrl); MainMenu(); });
        Player.RegisterScene("Klondike", () => { Managers(configUrl); Klondike(); });
        Player.RegisterScene("Test", Test);
        Player.RegisterPrefab("Card", CardPrefab);
    }

    /// <summary>
    /// The position is set after SetParent, so x and y are absolute canvas coordinates wherever the
    /// parent sits. sizeDelta holds the full width and height, from which TapPoint in Program
    /// rebuilds the object's rect.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x, float y, float width, float height)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, y);
        go.transform.sizeDelta = new Vector2(width, height);
        return go;
    }

    static GameObject MakeImage(string name, Transform parent, float x, float y, float width, float height)
    {
        GameObject go = Make(name, parent, x, y, width, height);
        go.AddComponent<Image>();
        return go;
    }

    static Text MakeText(string name, Transform parent, float x, float y, string text)
    {
        Text t = Make(name, parent, x, y, 200f, 40f).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static List<Sound> Sounds(params string[] names)
    {
        List<Sound> list = new List<Sound>();
        foreach (string name in names)
        {
            // Each clip is named after its sound; the names are what AudioManager.PlaySound
            // matches.
            list.Add(new Sound { name = name, clip = new AudioClip(name) });
        }
        return list;
    }

    /// <summary>A full-screen box over a dark overlay, drawn over the scene when shown.</summary>
    static T MakeBox<T>(string name, Transform parent, string title) where T : DialogBox, new()
    {
        // The component goes on last, after the CanvasGroup and the title text exist.
        return MakeBox(name, parent, title).AddComponent<T>();
    }

    static GameObject MakeBox(string name, Transform parent, string title)
    {
        // The box covers the whole canvas, centred at (500, 750). Its title sits at y = 1050 and
        // is named txt plus the box name plus Title, for example txtQuitBoxTitle.
        GameObject go = MakeImage(name, parent, Width / 2f, Height / 2f, Width, Height);
        go.AddComponent<CanvasGroup>();
        MakeText("txt" + name + "Title", go.transform, Width / 2f, Height * 0.7f, title);
        return go;
    }

    static Transform MakeCanvas()
    {
        // The root of a scene's UI, with no parent; boxes, piles and labels are made under it.
        GameObject canvas = Make("Canvas", null, Width / 2f, Height / 2f, Width, Height);
        canvas.AddComponent<Canvas>();
        return canvas.transform;
    }

    /// <summary>The objects kept across scenes; a scene's copies destroy themselves when the first ones live.</summary>
    static void Managers(string configUrl)
    {
        AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
        audio.music = new AudioClip("music");
        // configUrl is set right after AddComponent, before RemoteConfig's Start begins the
        // download with it.
        RemoteConfig config = new GameObject("RemoteConfig").AddComponent<RemoteConfig>();
        config.configUrl = configUrl;
        RemoteAPI api = new GameObject("RemoteAPI").AddComponent<RemoteAPI>();
        AdsManager ads = new GameObject("AdsManager").AddComponent<AdsManager>();
        ads.isAutoInit = false;
        ads.cfgUrl = configUrl;
    }

    static void Splash(string configUrl)
    {
        Managers(configUrl);
        SplashScene splash = new GameObject("SplashScene").AddComponent<SplashScene>();
        // The splash script's references are filled by looking up the managers just made by name.
        splash.remoteConfig = GameObject.Find("RemoteConfig").GetComponent<RemoteConfig>();
        splash.remoteApi = GameObject.Find("RemoteAPI").GetComponent<RemoteAPI>();
        splash.audioManager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        splash.sounds = Sounds("sfx_button");
    }

    static void MainMenu()
    {
        Transform canvas = MakeCanvas();
        MakeBox<QuitBox>("QuitBox", canvas, "Выйти из игры?");
        MakeBox<DialogBox>("RulesBox", canvas, "Правила");
        // The switches are made first, so that their Start runs before the box's.
        GameObject box = MakeBox("SettingsBox", canvas, "Настройки");
        // toggles[0] to toggles[4] are handed to SettingsBox below in this same order.
        string[] names = { "tgSound", "tgMusic", "tgWin", "tgScreen", "tgStep" };
        MyToggle[] toggles = new MyToggle[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // Switches stack down the middle from y = 1000 in steps of 100, so tgStep, the fifth,
            // sits at y = 600.
            GameObject go = MakeImage(names[i], box.transform, Width / 2f, 1000f - i * 100f, 120f, 60f);
            go.AddComponent<Toggle>();
            toggles[i] = go.AddComponent<MyToggle>();
            toggles[i].pipka = MakeImage("pipka", go.transform, Width / 2f + 26f, 1000f - i * 100f, 50f, 50f).transform;
        }
        SettingsBox settings = box.AddComponent<SettingsBox>();
        settings.tgSound = toggles[0];
        settings.tgMusic = toggles[1];
        settings.tgWin = toggles[2];
        settings.tgScreen = toggles[3];
        settings.tgStep = toggles[4];
        new GameObject("MainScene").AddComponent<MainScene>().sounds = Sounds("sfx_button");
    }

    static void Klondike()
    {
        Transform canvas = MakeCanvas();
        // Top row of labels at y = 1460; Program.Show prints every active text, so these appear
        // with their starting values.
        MakeText("txtStepsVal", canvas, 150f, 1460f, "0");
        MakeText("txtScoreVal", canvas, 400f, 1460f, "0");
        MakeText("txtTimeVal", canvas, 650f, 1460f, "00:00");
        MakeText("txtModeLabel", canvas, 850f, 1460f, "");
        GameObject auto = MakeImage("AutoCompete", canvas, 880f, 1390f, 200f, 60f);
        MakeText("txtAutoCompete", auto.transform, 880f, 1390f, "Авто");

        // Groups of zero size at the origin; their names form the paths Decks/Deck, Top/Top1 and
        // Columns/Col1 that Program.Show finds piles by.
        Transform decks = Make("Decks", canvas, 0f, 0f, 0f, 0f).transform;
        MakeImage("Deck", decks, 110f, 1250f, CardWidth, CardHeight).AddComponent<DeckCell>();
        MakeImage("Deck1", decks, 240f, 1250f, CardWidth, CardHeight).AddComponent<DeckCell>();
        Transform top = Make("Top", canvas, 0f, 0f, 0f, 0f).transform;
        for (int i = 1; i <= 4; i++)
        {
            // The foundations share a number that no other pile has.
            MakeImage("Top" + i, top, 500f + (i - 1) * 130f, 1250f, CardWidth, CardHeight).AddComponent<TopCell>().colNumber = -1;
        }
        Transform columns = Make("Columns", canvas, 0f, 0f, 0f, 0f).transform;
        for (int i = 1; i <= 7; i++)
        {
            // Columns are numbered 1 to 7, at x = 110 to 890, 130 apart; Container.TakeCards
            // passes this number on to each card it takes.
            MakeImage("Col" + i, columns, 110f + (i - 1) * 130f, 1050f, CardWidth, CardHeight).AddComponent<ColumnCell>().colNumber = i;
        }
        // A plain image with no script, a band from y = 210 to 450.
        MakeImage("FreeSpace", canvas, Width / 2f, 330f, Width, 240f);
        BottomBox bottom = MakeImage("BottomBox", canvas, Width / 2f, 100f, Width, 150f).AddComponent<BottomBox>();
        // chevron is an empty object near the top of the bottom box, whose band runs from y = 25
        // to 175.
        bottom.chevron = Make("chevron", bottom.transform, Width / 2f, 150f, 40f, 40f);

        DialogBox newGame = MakeBox<DialogBox>("NewGameBox", canvas, "Новая игра");
        MakeText("txtContinue", newGame.transform, Width / 2f, 900f, "Продолжить игру");
        GameResultBox result = MakeBox<GameResultBox>("GameResultBox", canvas, "Победа!");
        ResultTexts(result);
        StatisticsBox stats = MakeBox<StatisticsBox>("StatisticsBox", canvas, "Статистика");
        // Names and order match the six fields assigned below; rows fall from y = 1000 in steps of
        // 60, down to y = 700.
        string[] names = { "txtWinGamesValue", "txtWinGamesProcValue", "txtTotalGamesValue", "txtMinGameTime", "txtMinGameSteps", "txtGameRecord" };
        Text[] texts = new Text[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            texts[i] = MakeText(names[i], stats.transform, Width / 2f, 1000f - i * 60f, "");
        }
        stats.txtWinGamesValue = texts[0];
        stats.txtWinGamesProcValue = texts[1];
        stats.txtTotalGamesValue = texts[2];
        stats.txtMinGameTime = texts[3];
        stats.txtMinGameSteps = texts[4];
        stats.txtGameRecord = texts[5];
        MakeBox<QuitBox>("QuitBox", canvas, "Выйти из игры?");

        // The game script comes last, with the button and shake sounds.
        new GameObject("Solitaire").AddComponent<Solitaire>().sounds = Sounds("sfx_button", "sfx_shake");
    }

    /// <summary>
    /// Shared by Klondike and Test: four rows from y = 1000 down to y = 820, 60 apart.
    /// </summary>
    static void ResultTexts(GameResultBox result)
    {
        result.txtStepsValue = MakeText("txtStepsValue", result.transform, Width / 2f, 1000f, "");
        result.txtTimeValue = MakeText("txtTimeValue", result.transform, Width / 2f, 940f, "");
        result.txtScoreValue = MakeText("txtScoreValue", result.transform, Width / 2f, 880f, "");
        result.txtRecordValue = MakeText("txtRecordValue", result.transform, Width / 2f, 820f, "");
    }

    static void Test()
    {
        // Test gets only an AudioManager, with no config address and none of the other managers.
        new GameObject("AudioManager").AddComponent<AudioManager>().music = new AudioClip("music");
        Transform canvas = MakeCanvas();
        ResultTexts(MakeBox<GameResultBox>("GameResultBox", canvas, "Победа!"));
        new GameObject("TestScene").AddComponent<TestScene>();
    }

    static GameObject CardPrefab()
    {
        // Because the root sits at the origin, the children's positions below are also their
        // offsets from the card's centre.
        GameObject card = Make("Card", null, 0f, 0f, CardWidth, CardHeight);
        card.AddComponent<Image>();
        card.AddComponent<CanvasGroup>();
        card.AddComponent<AudioSource>();
        // front and back both cover the whole card; front carries the suit, the image and the val
        // text.
        GameObject front = MakeImage("front", card.transform, 0f, 0f, CardWidth, CardHeight);
        MakeImage("suit", front.transform, -30f, 45f, 30f, 30f);
        MakeImage("image", front.transform, 0f, -10f, 60f, 60f);
        Make("val", front.transform, 30f, 45f, 40f, 30f).AddComponent<Text>();
        MakeImage("back", card.transform, 0f, 0f, CardWidth, CardHeight).transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        // Card is added only after all its children and the Image, CanvasGroup and AudioSource
        // exist.
        card.AddComponent<Card>();
        return card;
    }
}

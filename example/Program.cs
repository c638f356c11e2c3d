// The start: does the engine's part on the stand-in engine. It builds the scenes, runs the frames
// and hands in the player's input, read from standard input one command a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    const int DragFrames = 10;
    static DateTime lastKey = DateTime.MinValue;

    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: Example DATA_FOLDER CONFIG_URL [SCENE]");
            return 2;
        }
        Start(args[0], args[1], args.Length > 2 ? args[2] : "Splash");
        string line;
        while (!Player.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            Run(line);
        }
        return 0;
    }

    /// <summary>The data folder holds the preferences and the deals cache; the config's address goes to RemoteConfig.</summary>
    public static void Start(string dataFolder, string configUrl, string scene)
    {
        Directory.CreateDirectory(dataFolder);
        Player.Reset(Path.GetFullPath(dataFolder));
        Scenes.Register(configUrl);
        Player.LoadScene(scene);
    }

    public static void Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || Player.QuitRequested)
        {
            return;
        }
        Console.WriteLine("> " + command);
        switch (words[0])
        {
            case "wait":
                Player.Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "tap":
                Drag(words[1], null);
                break;
            case "drag":
                Drag(words[1], words[2]);
                break;
            case "key":
                // A person's presses are never less than 100 ms apart.
                int gap = 110 - (int)(DateTime.Now - lastKey).TotalMilliseconds;
                if (gap > 0)
                {
                    Thread.Sleep(gap);
                }
                Player.SetInput(Input.mousePosition, false, false, false, Enum.Parse<KeyCode>(words[1]));
                Player.Frame();
                lastKey = DateTime.Now;
                break;
            case "click":
                Click(words[1], words[2]);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("unknown command: " + command);
                break;
        }
    }

    /// <summary>What a UI button wired to that method of a component on the object does.</summary>
    static void Click(string objectName, string method)
    {
        GameObject go = GameObject.Find(objectName);
        MonoBehaviour target = go == null ? null : go.GetComponents<MonoBehaviour>()
            .FirstOrDefault(mb => mb.GetType().GetMethod(method, Type.EmptyTypes) != null);
        if (target == null)
        {
            Console.WriteLine("click: no " + method + " on " + objectName);
            return;
        }
        try
        {
            target.GetType().GetMethod(method, Type.EmptyTypes).Invoke(target, null);
        }
        catch (TargetInvocationException e)
        {
            UnityEngine.Debug.LogException(e.InnerException);
        }
        Player.Frame();
    }

    /// <summary>Press on a point of the object that nothing covers; move it until it lies on the target; release.</summary>
    static void Drag(string name, string targetName)
    {
        GameObject go = GameObject.Find(name);
        GameObject target = targetName == null ? null : GameObject.Find(targetName);
        Vector2? point = go == null ? null : TapPoint(go);
        if (point == null || (targetName != null && target == null))
        {
            Console.WriteLine("no free point on " + name + (targetName != null ? " or no " + targetName : ""));
            return;
        }
        Vector2 from = point.Value;
        Vector2 to = from;
        if (target != null)
        {
            // The card ends a little below the target's middle, where a card laid on it lies.
            to = from + ((Vector2)target.transform.position + new Vector2(0f, -20f) - (Vector2)go.transform.position);
        }
        Player.SetInput(from, true, false, false, KeyCode.None);
        Player.Frame();
        if (target != null)
        {
            for (int i = 1; i <= DragFrames; i++)
            {
                Player.SetInput(from + (to - from) * ((float)i / DragFrames), false, false, true, KeyCode.None);
                Player.Frame();
            }
        }
        Player.SetInput(to, false, true, false, KeyCode.None);
        Player.Frame();
        Player.Frame();
    }

    /// <summary>
    /// A point whose topmost hit is the object or one of its own parts; else one whose topmost hit
    /// lies inside it, such as a card on a pile.
    /// </summary>
    static Vector2? TapPoint(GameObject go)
    {
        RectTransform rt = go.transform;
        Rect r = new Rect(rt.position.x - rt.sizeDelta.x / 2f, rt.position.y - rt.sizeDelta.y / 2f, rt.sizeDelta.x, rt.sizeDelta.y);
        Vector2? inside = null;
        for (float y = r.yMax - 2f; y > r.yMin; y -= 4f)
        {
            for (float x = r.xMin + 2f; x < r.xMax; x += 4f)
            {
                PointerEventData data = new PointerEventData(EventSystem.current) { position = new Vector2(x, y) };
                List<RaycastResult> hits = new List<RaycastResult>();
                EventSystem.current.RaycastAll(data, hits);
                if (hits.Count == 0)
                {
                    continue;
                }
                Transform t = hits[0].gameObject.transform;
                while (t != null && t.gameObject != go && t.gameObject.GetComponent<MonoBehaviour>() == null)
                {
                    t = t.parent;
                }
                if (t != null && t.gameObject == go)
                {
                    return data.position;
                }
                for (t = hits[0].gameObject.transform; inside == null && t != null; t = t.parent)
                {
                    if (t.gameObject == go)
                    {
                        inside = data.position;
                    }
                }
            }
        }
        return inside;
    }

    /// <summary>Each active text with its object's name, then each pile from bottom to top, face-up cards marked with *.</summary>
    static void Show()
    {
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            // A card's own label is shown with its pile.
            if (text.transform.parent?.parent?.GetComponent<Card>() == null)
            {
                Console.WriteLine("text " + text.name + ": " + text.text);
            }
        }
        foreach (Toggle toggle in UnityEngine.Object.FindObjectsOfType<Toggle>())
        {
            Console.WriteLine("toggle " + toggle.name + ": " + (toggle.isOn ? "on" : "off"));
        }
        foreach (string pile in new[] { "Decks/Deck", "Decks/Deck1", "Top/Top1", "Top/Top2", "Top/Top3", "Top/Top4",
            "Columns/Col1", "Columns/Col2", "Columns/Col3", "Columns/Col4", "Columns/Col5", "Columns/Col6", "Columns/Col7" })
        {
            GameObject go = GameObject.Find(pile);
            if (go != null)
            {
                Console.WriteLine(("pile " + go.name + ": " + Pile(go.GetComponent<Container>())).TrimEnd());
            }
        }
    }

    /// <summary>A pile from bottom to top, face-up cards marked with *.</summary>
    public static string Pile(Container container)
    {
        List<string> cards = new List<string>();
        for (int i = 0; i < container.cards.Count; i++)
        {
            Card card = container.cards.Get(i);
            cards.Add((card.isOpened ? "*" : "") + card.CardValue);
            cards.Add(Pile(card));
        }
        return string.Join(" ", cards.Where(c => c.Length > 0));
    }
}

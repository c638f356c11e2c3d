// Stand-in for the Unity engine (not rebuilt): time, logging, input, preferences, resources,
// application and screen settings, sound and the small components, as the game's scripts call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e)
        {
            Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
    }

    public enum SystemLanguage { English, Russian }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        public static SystemLanguage systemLanguage { get; internal set; }
        /// <summary>
        /// Always reports a local network connection, unlike Unity, which reports the device's
        /// actual state.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        /// <summary>Ends the program: the start stops its frames.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Player.QuitRequested = true;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static int timeout = SleepTimeout.SystemSetting;

        /// <summary>Nothing sleeps: a change prints the new value.</summary>
        public static int sleepTimeout
        {
            get { return timeout; }
            set
            {
                if (value != timeout)
                {
                    Debug.Log("[screen] sleepTimeout " + value);
                }
                timeout = value;
            }
        }
    }

    /// <summary>Kept in a file in the data folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        static void Set(string key, JsonElement value)
        {
            Values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, JsonSerializer.SerializeToElement(value));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, JsonSerializer.SerializeToElement(value));
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
            }
        }
    }

    public enum KeyCode { None, Escape }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>The player's input of the current frame, set by the start.</summary>
    public static class Input
    {
        internal static KeyCode keyUp;
        internal static bool mouseDown;
        internal static bool mouseUp;

        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// No touches are ever reported, unlike Unity on a touch screen.
        /// </summary>
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static bool GetKeyUp(KeyCode key)
        {
            // Only the one key set by SetInput for the frame can be reported as released. Unity
            // tracks every key.
            return key == keyUp;
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only the left button (0) is tracked, and other buttons always give false, unlike
            // Unity.
            return button == 0 && mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseUp;
        }
    }

    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, KeyUp, Repaint }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type = EventType.Repaint;
    }

    public class Camera
    {
        public static Camera main { get; } = new Camera();

        /// <summary>A screen-space canvas: screen and world coincide.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>Nothing is heard: playing a clip prints its name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            if (clip != null && !mute)
            {
                Debug.Log("[sound] " + clip.name + (loop ? " (loop)" : ""));
            }
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored and the sprite takes the whole texture and its name.
            // Unity cuts the sprite from that rect around that pivot.
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>The project's Resources folder, beside the program.</summary>
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            // Only registered prefabs and PNG textures load, and any other type, a Sprite
            // included, gives null. Unity loads any asset type found under Resources.
            if (typeof(T) == typeof(GameObject))
            {
                return prefabs.TryGetValue(path, out GameObject prefab) ? prefab as T : null;
            }
            string file = Path.Combine(Folder, path + ".png");
            if (typeof(T) != typeof(Texture2D) || !File.Exists(file))
            {
                return null;
            }
            // A PNG's width and height are the first two numbers of its IHDR chunk.
            byte[] png = File.ReadAllBytes(file);
            Texture2D texture = new Texture2D { name = path };
            texture.width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19];
            texture.height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
            return texture as T;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute { }
}

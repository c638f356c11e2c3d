// Stand-in for the Unity engine (not rebuilt): the frame loop that the engine runs, and the calls
// with which the start registers its scenes and prefabs and hands in the player's input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        /// <summary>The answers of the services' calls, run at the start of the next frame.</summary>
        internal static readonly Queue<Action> later = new Queue<Action>();
        static int created;
        internal static int building;

        public static bool QuitRequested { get; internal set; }

        /// <summary>Starts afresh: no objects, time zero, preferences read from the data folder.</summary>
        public static void Reset(string dataPath)
        {
            foreach (GameObject go in GameObject.roots.ToList())
            {
                go.DestroyTree();
            }
            behaviours.Clear();
            coroutines.Clear();
            later.Clear();
            DG.Tweening.DOTween.KillAll();
            Time.time = 0f;
            Time.frameCount = 0;
            QuitRequested = false;
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Reload();
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>A prefab is kept as the code that builds a new copy of it.</summary>
        public static void RegisterPrefab(string name, Func<GameObject> build)
        {
            Resources.prefabs[name] = new GameObject(name, false) { prefabBuilder = build };
        }

        public static void LoadScene(string name)
        {
            SceneManager.LoadScene(name);
            SceneManager.FinishLoading();
        }

        /// <summary>Inspector values are set while a scene or a prefab is built; Awake runs after.</summary>
        internal static T Build<T>(Func<T> build)
        {
            building++;
            T result = build();
            building--;
            if (building == 0)
            {
                foreach (MonoBehaviour mb in behaviours.ToList())
                {
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy)
                    {
                        mb.WakeUp();
                    }
                }
            }
            return result;
        }

        internal static void Register(MonoBehaviour mb)
        {
            mb.order = created++;
            behaviours.Add(mb);
        }

        static List<MonoBehaviour> Alive(Func<MonoBehaviour, bool> filter)
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy && filter(b)).ToList();
        }

        /// <summary>Press, release and drag of the pointer, and a released key, for the next frame.</summary>
        public static void SetInput(Vector2 mouse, bool down, bool up, bool drag, KeyCode keyUp)
        {
            Input.mousePosition = mouse;
            Input.mouseDown = down;
            Input.mouseUp = up;
            Input.keyUp = keyUp;
            Event.current.type = down ? EventType.MouseDown : up ? EventType.MouseUp : drag ? EventType.MouseDrag
                : keyUp != KeyCode.None ? EventType.KeyUp : EventType.Repaint;
        }

        /// <summary>One frame: the services' answers, Start of new scripts, Update, coroutines, tweens, OnGUI, then a pending scene load.</summary>
        public static void Frame()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Time.frameCount++;
            for (int n = later.Count; n > 0; n--)
            {
                later.Dequeue()();
            }
            foreach (MonoBehaviour mb in Alive(b => b.awoken && !b.started))
            {
                if (!mb.destroyed)
                {
                    mb.started = true;
                    mb.Send("Start");
                }
            }
            foreach (MonoBehaviour mb in Alive(b => b.started))
            {
                mb.Send("Update");
            }
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.owner.destroyed)
                {
                    co.done = true;
                }
                if (!co.done && co.Ready)
                {
                    co.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
            DG.Tweening.DOTween.Step(FrameTime);
            foreach (MonoBehaviour mb in Alive(b => b.started))
            {
                mb.Send("OnGUI");
            }
            SetInput(Input.mousePosition, false, false, false, KeyCode.None);
            SceneManager.FinishLoading();
        }

        /// <summary>Lets that much game time pass, frame by frame, unless the program quits.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - FrameTime / 2f;
            while (Time.time < end && !QuitRequested)
            {
                Frame();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static string pending;

        /// <summary>The scene is built at the end of the frame; an unknown scene changes nothing.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!Player.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            pending = sceneName;
        }

        internal static void FinishLoading()
        {
            if (pending == null)
            {
                return;
            }
            string name = pending;
            pending = null;
            foreach (GameObject go in GameObject.roots.ToList())
            {
                if (!go.keepOnLoad)
                {
                    go.DestroyTree();
                }
            }
            Debug.Log("[scene] " + name);
            Player.Build(() => { Player.scenes[name](); return name; });
        }
    }
}

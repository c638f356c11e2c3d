// Stand-in for the DOTween asset, written from the game's calls: the tweens run over their
// duration in the engine's simulated time and call OnComplete once at the end. A tween reads its
// start value when it starts, so a Sequence's later steps start where the earlier ones ended.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    // The scripts import this namespace; nothing of it is called.
    internal struct VectorOptions { }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InOutCirc }

    public abstract class Tween
    {
        internal TweenCallback onComplete;
        internal bool relative;
        bool completed;

        /// <summary>Advances by dt; true once the tween has ended.</summary>
        internal bool Step(float dt)
        {
            if (!completed && Advance(dt))
            {
                completed = true;
                onComplete?.Invoke();
            }
            return completed;
        }

        protected abstract bool Advance(float dt);
    }

    public class Tweener : Tween
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 endValue;
        readonly float duration;
        Vector3 from;
        Vector3 to;
        float elapsed = -1f;

        internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            DOTween.active.Add(this);
        }

        protected override bool Advance(float dt)
        {
            if (elapsed < 0f)
            {
                elapsed = 0f;
                from = getter();
                to = relative ? from + endValue : endValue;
            }
            elapsed += dt;
            float k = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
            setter(Vector3.Lerp(from, to, k));
            return k >= 1f;
        }
    }

    public class Sequence : Tween
    {
        readonly List<Tween> steps = new List<Tween>();

        public Sequence Append(Tween tween)
        {
            DOTween.active.Remove(tween);
            steps.Add(tween);
            return this;
        }

        protected override bool Advance(float dt)
        {
            while (steps.Count > 0 && steps[0].Step(dt))
            {
                steps.RemoveAt(0);
                // The next step is stepped with a dt of 0 in the frame the previous one ends. It
                // reads its start value then, but the leftover time of that frame is lost. DOTween
                // times a Sequence as one timeline, so its next step would get that leftover time.
                dt = 0f;
            }
            return steps.Count == 0;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence()
        {
            Sequence seq = new Sequence();
            active.Add(seq);
            return seq;
        }

        /// <summary>Called by the engine once a frame.</summary>
        internal static void Step(float dt)
        {
            foreach (Tween t in active.ToList())
            {
                if (t.Step(dt))
                {
                    active.Remove(t);
                }
            }
        }

        internal static void KillAll()
        {
            active.Clear();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            return t.SetRelative(true);
        }

        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            t.relative = isRelative;
            return t;
        }

        /// <summary>Every tween here runs linearly; the ease only shapes the look.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// Here snapping is ignored. In DOTween, passing true rounds the tweened values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(() => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(() => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(() => new Vector3(target.localPosition.x, 0f), v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z), new Vector3(endValue, 0f), duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(() => new Vector3(target.localPosition.y, 0f), v => target.localPosition = new Vector3(target.localPosition.x, v.x, target.localPosition.z), new Vector3(endValue, 0f), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // Euler angles are lerped one component at a time. Going from 350 to 10 degrees
            // therefore turns back 340 degrees. DOTween's default rotate mode would take the short
            // way of 20 degrees.
            return new Tweener(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(() => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(() => new Vector3(target.alpha, 0f), v => target.alpha = v.x, new Vector3(endValue, 0f), duration);
        }
    }
}

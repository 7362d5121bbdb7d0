// Stand-in for the DOTween tween library: tweens, their settings and the runner that the
// engine's frame loop drives. Written from the game's calls only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void DOSetter<T>(T pNewValue);

    public enum Ease
    {
        OutQuad,
        OutBack,
        OutBounce
    }

    public enum UpdateType
    {
        Normal,
        Fixed
    }

    public static class DOTween
    {
        internal static readonly List<Tweener> tweens = new List<Tweener>();
        static DOTweenRunner runner;

        // A virtual tween: calls setter with values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(null, duration, null, e => setter(Mathf.LerpUnclamped(startValue, endValue, e)));
        }

        internal static Tweener Add(object target, float duration, Action<bool> start, Action<float> apply)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("DOTween");
                runner = go.AddComponent<DOTweenRunner>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            Tweener t = new Tweener(target, duration, start, apply);
            tweens.Add(t);
            return t;
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tweener t in tweens.ToArray())
            {
                t.Step(t.independent ? unscaledDeltaTime : deltaTime);
            }
            tweens.RemoveAll(t => t.killed);
        }

        // Kills (or completes) every live tween on target.
        internal static void ForTarget(object target, bool complete, bool withCallbacks)
        {
            foreach (Tweener t in tweens.ToArray())
            {
                if (t.killed || !ReferenceEquals(t.target, target)) continue;
                if (complete) t.Complete(withCallbacks);
                else t.killed = true;
            }
        }
    }

    public class Tweener
    {
        internal readonly object target;
        internal bool killed;
        internal bool independent;
        readonly float duration;
        readonly Action<bool> start;
        readonly Action<float> apply;
        float delay;
        float elapsed;
        int loops = 1;
        Ease ease = Ease.OutQuad;
        bool relative;
        bool started;
        TweenCallback onComplete;

        internal Tweener(object target, float duration, Action<bool> start, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.start = start;
            this.apply = apply;
        }

        public Tweener SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        // -1 loops forever; each loop restarts from the start values.
        public Tweener SetLoops(int loops)
        {
            this.loops = loops;
            return this;
        }

        // The end value is taken as an offset from the start value.
        public Tweener SetRelative(bool isRelative = true)
        {
            relative = isRelative;
            return this;
        }

        // Every update type runs once a frame here; an independent tween ignores the time scale.
        public Tweener SetUpdate(UpdateType updateType, bool isIndependentUpdate = false)
        {
            independent = isIndependentUpdate;
            return this;
        }

        public Tweener OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        internal void Step(float dt)
        {
            if (killed) return;
            UnityEngine.Object obj = target as UnityEngine.Object;
            if (target != null && obj == null)
            {
                killed = true;
                return;
            }
            elapsed += dt;
            if (elapsed < delay) return;
            Begin();
            float position = elapsed - delay;
            if (loops != -1 && position >= duration * Math.Max(loops, 1))
            {
                Complete(true);
                return;
            }
            float loopTime = duration > 0 ? (position % duration) / duration : 1f;
            apply(Evaluate(loopTime));
        }

        internal void Complete(bool withCallbacks)
        {
            Begin();
            apply(1f);
            killed = true;
            if (withCallbacks && onComplete != null) onComplete();
        }

        // Start values are taken on the first update after the delay.
        void Begin()
        {
            if (started) return;
            started = true;
            if (start != null) start(relative);
        }

        float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f)
                    {
                        t -= 1.5f / 2.75f;
                        return 7.5625f * t * t + 0.75f;
                    }
                    if (t < 2.5f / 2.75f)
                    {
                        t -= 2.25f / 2.75f;
                        return 7.5625f * t * t + 0.9375f;
                    }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default:
                    return t * (2f - t);
            }
        }
    }

    // Lives on the "DOTween" object and advances every tween once a frame.
    internal class DOTweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }

        // The engine is torn down (quit or reset): its tweens go with it.
        void OnDestroy()
        {
            DOTween.tweens.Clear();
        }
    }
}

// Stand-in for DOTween's shortcut extension methods on engine objects (the ones the game calls).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ColorTo(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Add(target, duration,
                rel => from = target.color.a,
                e =>
                {
                    Color c = target.color;
                    c.a = Mathf.LerpUnclamped(from, endValue, e);
                    target.color = c;
                });
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float from = 0f;
            return DOTween.Add(target, duration,
                rel => from = target.fillAmount,
                e => target.fillAmount = Mathf.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return ColorTo(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default(Vector3);
            return DOTween.Add(target, duration,
                rel => from = target.localPosition,
                e => target.localPosition = Vector3.LerpUnclamped(from, endValue, e));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            float to = endValue;
            return DOTween.Add(target, duration,
                rel =>
                {
                    from = target.localPosition.x;
                    to = rel ? from + endValue : endValue;
                },
                e =>
                {
                    Vector3 p = target.localPosition;
                    p.x = Mathf.LerpUnclamped(from, to, e);
                    target.localPosition = p;
                });
        }

        // Moves to endValue while jumping numJumps times, each jump jumpPower high.
        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            Vector3 from = default(Vector3);
            Vector3 to = endValue;
            return DOTween.Add(target, duration,
                rel =>
                {
                    from = target.localPosition;
                    to = rel ? from + endValue : endValue;
                },
                e =>
                {
                    Vector3 p = Vector3.LerpUnclamped(from, to, e);
                    float j = e * numJumps;
                    j -= Mathf.Floor(j);
                    p.y += jumpPower * 4f * j * (1f - j);
                    target.localPosition = p;
                });
        }

        // Turns each axis the short way round.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default(Vector3);
            Vector3 turn = default(Vector3);
            return DOTween.Add(target, duration,
                rel =>
                {
                    from = target.localEulerAngles;
                    turn = new Vector3(DeltaAngle(from.x, endValue.x), DeltaAngle(from.y, endValue.y), DeltaAngle(from.z, endValue.z));
                },
                e => target.localEulerAngles = from + turn * e);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = default(Vector3);
            Vector3 to = new Vector3(endValue, endValue, endValue);
            return DOTween.Add(target, duration,
                rel => from = target.localScale,
                e => target.localScale = Vector3.LerpUnclamped(from, to, e));
        }

        // Kills every tween on target; complete first moves each to its end value.
        public static void DOKill(this Component target, bool complete = false)
        {
            DOTween.ForTarget(target, complete, false);
        }

        // Moves every tween on target to its end value and kills it.
        public static void DOComplete(this Component target, bool withCallbacks = false)
        {
            DOTween.ForTarget(target, true, withCallbacks);
        }

        static Tweener ColorTo(object target, Func<Color> get, Action<Color> set, Color endValue, float duration)
        {
            Color from = default(Color);
            return DOTween.Add(target, duration,
                rel => from = get(),
                e => set(Color.LerpUnclamped(from, endValue, e)));
        }

        // The signed turn from a to b in degrees, between -180 and 180.
        static float DeltaAngle(float a, float b)
        {
            float d = (b - a) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }
    }
}

// A small replacement for the tween library (DG.Tweening), which can't be had here, written from
// what the game's scripts call. Tweens really run: each starts on its first tick from its target's
// value at that moment and moves linearly to the end value over its duration, ticked once a frame
// by a behaviour of its own in the current scene, so a scene change drops them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public enum Ease {
        Linear
    }

    public enum LoopType {
        Restart
    }

    public class Tweener {
        internal readonly Component target;
        internal float duration;
        readonly Func<object, Action<float>> begin;
        Action<float> apply;
        float elapsed;
        internal int loops = 1;
        internal bool unscaled;
        internal bool paused;
        internal bool active = true;
        internal Action onComplete;
        internal Action onUpdate;
        internal Action onStepComplete;

        /// <summary>
        /// begin takes the start value, or reads it from the target when that is null, and gives
        /// the step for a progress from 0 to 1.
        /// </summary>
        internal Tweener(Component target, float duration, Func<object, Action<float>> begin) {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            TweenRunner.Current().tweens.Add(this);
        }

        internal void Tick() {
            if (!active || paused) {
                return;
            }
            apply ??= begin(null);
            elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            bool cycleEnd = elapsed >= duration;
            apply(cycleEnd ? 1f : elapsed / duration);
            onUpdate?.Invoke();
            if (!cycleEnd) {
                return;
            }
            onStepComplete?.Invoke();
            if (loops < 0 || --loops > 0) {
                elapsed = Math.Max(0f, elapsed - duration);
                return;
            }
            active = false;
            onComplete?.Invoke();
        }

        /// <summary>Sets a new start value and duration, and rewinds the tween to that start.</summary>
        public Tweener ChangeStartValue(object newStartValue, float newDuration = -1f) {
            if (newDuration > 0f) {
                duration = newDuration;
            }
            elapsed = 0f;
            apply = begin(newStartValue);
            apply(0f);
            return this;
        }
    }

    /// <summary>The library's own behaviour: ticks the current scene's tweens once a frame.</summary>
    class TweenRunner : MonoBehaviour {
        internal readonly List<Tweener> tweens = new List<Tweener>();

        internal static TweenRunner Current() {
            return FindObjectOfType<TweenRunner>() ?? new GameObject("[DOTween]").AddComponent<TweenRunner>();
        }

        void Update() {
            foreach (Tweener tween in tweens.ToList()) {
                tween.Tick();
            }
            tweens.RemoveAll(t => !t.active);
        }
    }

    public static class DOTween {
        public static Tweener To(Action<float> setter, float startValue, float endValue, float duration) {
            return new Tweener(null, duration, _ => p => setter(startValue + (endValue - startValue) * p));
        }
    }

    public static class ShortcutExtensions {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) {
            return new Tweener(target, duration, from => {
                float start = from is Vector3 value ? value.x : target.localPosition.x;
                return p => target.localPosition = new Vector3(start + (endValue - start) * p, target.localPosition.y, target.localPosition.z);
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) {
            return new Tweener(target, duration, _ => {
                float start = target.localPosition.y;
                return p => target.localPosition = new Vector3(target.localPosition.x, start + (endValue - start) * p, target.localPosition.z);
            });
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) {
            return new Tweener(target, duration, _ => {
                Color s = target.color;
                return p => target.color = new Color(s.r + (endValue.r - s.r) * p, s.g + (endValue.g - s.g) * p, s.b + (endValue.b - s.b) * p, s.a + (endValue.a - s.a) * p);
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration) {
            return new Tweener(target, duration, _ => {
                float start = target.color.a;
                return p => target.color = new Color(target.color.r, target.color.g, target.color.b, start + (endValue - start) * p);
            });
        }

        /// <summary>Kills the tweens of this target: they stop where they are, with no callback.</summary>
        public static void DOKill(this Component target) {
            foreach (Tweener tween in TweenRunner.Current().tweens.Where(t => t.target == target)) {
                tween.active = false;
            }
        }
    }

    /// <summary>Each of these does nothing on a null tween, as the library's own do.</summary>
    public static class TweenSettingsExtensions {
        public static Tweener OnComplete(this Tweener tween, Action action) {
            if (tween != null) {
                tween.onComplete = action;
            }
            return tween;
        }

        public static Tweener OnUpdate(this Tweener tween, Action action) {
            if (tween != null) {
                tween.onUpdate = action;
            }
            return tween;
        }

        public static Tweener OnStepComplete(this Tweener tween, Action action) {
            if (tween != null) {
                tween.onStepComplete = action;
            }
            return tween;
        }

        /// <summary>-1 loops forever; each cycle restarts from the start value.</summary>
        public static Tweener SetLoops(this Tweener tween, int loops, LoopType loopType) {
            if (tween != null) {
                tween.loops = loops;
            }
            return tween;
        }

        public static Tweener SetEase(this Tweener tween, Ease ease) {
            return tween;
        }

        /// <summary>true: the tween runs on unscaled time, so a time scale of 0 doesn't hold it.</summary>
        public static Tweener SetUpdate(this Tweener tween, bool isIndependentUpdate) {
            if (tween != null) {
                tween.unscaled = isIndependentUpdate;
            }
            return tween;
        }

        public static Tweener Play(this Tweener tween) {
            if (tween != null) {
                tween.paused = false;
            }
            return tween;
        }

        public static Tweener Pause(this Tweener tween) {
            if (tween != null) {
                tween.paused = true;
            }
            return tween;
        }

        /// <summary>A yield that waits until the tween completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tweener tween) {
            return new WaitUntil(() => !tween.active);
        }
    }
}

// Stand-in for the org.ElvoMex.Core framework, written from its callers: paths of timed steps and easings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace org.ElvoMex.Core.Path {
    public class CPath {
        readonly List<(float duration, Action<float> step)> steps = new List<(float, Action<float>)>();
        int index;
        float time;

        public bool Loop { get; set; }
        public bool Finished { get; private set; }

        public static CPath Create() => new CPath();

        public static CPath CreateLoop() => new CPath { Loop = true };

        public CPath Action(Action action) => Add(0, t => action());

        public CPath Wait(float seconds) => Add(seconds, t => { });

        // A step that gets its progress, 0 to 1, on each update and exactly 1 when it ends.
        internal CPath Add(float duration, Action<float> step) {
            steps.Add((duration, step));
            return this;
        }

        public void StopPath() {
            Finished = true;
        }

        // Steps in order; a looping path starts again after its last step.
        public void Update(float deltaTime) {
            time += deltaTime;
            while (!Finished && index < steps.Count) {
                var (duration, step) = steps[index];
                if (time < duration) {
                    step(time / duration);
                    return;
                }
                time -= duration;
                index++;
                step(1);
                if (index == steps.Count && Loop) {
                    index = 0;
                }
            }
            Finished = true;
        }
    }

    public static class EasingPath {
        public static CPath EasingLinear(this CPath path, float seconds, float from, float to, Action<float> action) {
            return Easing(path, seconds, from, to, action, t => t);
        }

        public static CPath EasingCircEaseIn(this CPath path, float seconds, float from, float to, Action<float> action) {
            return Easing(path, seconds, from, to, action, t => 1 - MathF.Sqrt(1 - t * t));
        }

        public static CPath EasingCircEaseOut(this CPath path, float seconds, float from, float to, Action<float> action) {
            return Easing(path, seconds, from, to, action, t => MathF.Sqrt(1 - (t - 1) * (t - 1)));
        }

        static CPath Easing(CPath path, float seconds, float from, float to, Action<float> action, Func<float, float> ease) {
            return path.Add(seconds, t => action(t >= 1 ? to : Mathf.Lerp(from, to, ease(t))));
        }
    }
}

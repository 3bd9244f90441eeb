// Small working replacement of org.RvnTools (not served): Path, a queue of steps played in order over frames,
// its linear easing, and Vector3.SetY.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace org.RvnTools.Core.Path
{
    public class Path
    {
        // A step takes the frame's time that is left and gives back what it leaves over, or a negative value while it runs
        private readonly Queue<Func<float, float>> _steps = new();

        public Path Action(Action action) => Add(time =>
        {
            action();
            return time;
        });

        public void StopPath() => _steps.Clear();

        // Plays the frame's time through the queued steps; false once nothing is left
        public bool Update(float deltaTime)
        {
            while (_steps.Count > 0)
            {
                deltaTime = _steps.Peek()(deltaTime);
                if (deltaTime < 0f)
                    return true;
                _steps.Dequeue();
            }
            return false;
        }

        internal Path Add(Func<float, float> step)
        {
            _steps.Enqueue(step);
            return this;
        }
    }

    public static class EasingPath
    {
        public static Path EasingLinear(Path path, float duration, float from, float to, Action<float> onUpdate)
        {
            var elapsed = 0f;
            return path.Add(time =>
            {
                elapsed += time;
                onUpdate(from + (to - from) * Math.Min(elapsed / duration, 1f));
                return elapsed - duration;
            });
        }
    }
}

namespace org.RvnTools.Core.Utils
{
    public static class VectorExtensions
    {
        public static Vector3 SetY(this Vector3 vector, float y) => new(vector.x, y, vector.z);
    }
}

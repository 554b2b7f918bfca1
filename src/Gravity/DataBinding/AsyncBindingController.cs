/*
 * Queues binding actions per owner on a singleton MonoBehaviour that is created lazily, and drains
 * them in Update. Each owner gets at most CountPerFrame actions each frame, so work for many
 * owners advances side by side.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gravity.DataBinding
{
    /// <summary>
    /// Spreads queued binding work over frames: each frame runs up to CountPerFrame actions of
    /// every owner, in the order they were queued. Created on first access.
    /// </summary>
    public class AsyncBindingController : MonoBehaviour
    {
        private const int CountPerFrame = 4;

        private static AsyncBindingController instance;
        public static AsyncBindingController Instance
        {
            get
            {
                // Unity's bool test is also true after the GameObject is destroyed, so a fresh one
                // gets created.
                if (!instance)
                {
                    instance = new GameObject("AsyncBindingController").AddComponent<AsyncBindingController>();
                }
                return instance;
            }
        }

        private Dictionary<object, Queue<Action>> queues = new Dictionary<object, Queue<Action>>();

        public void RunAsync(object owner, Action action)
        {
            Queue<Action> queue;
            if (!queues.TryGetValue(owner, out queue))
            {
                queue = new Queue<Action>();
                queues.Add(owner, queue);
            }
            queue.Enqueue(action);
        }

        private void Update()
        {
            // The keys are copied because emptied queues are removed from the dictionary during
            // the loop.
            foreach (var owner in new List<object>(queues.Keys))
            {
                var queue = queues[owner];
                // For example, ten actions queued for one owner run over three frames, as 4, 4 and
                // 2.
                for (int ix = 0; ix < CountPerFrame && queue.Count > 0; ++ix)
                {
                    queue.Dequeue()();
                }
                if (queue.Count == 0)
                {
                    queues.Remove(owner);
                }
            }
        }
    }
}

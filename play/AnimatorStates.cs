using System;
using System.Collections.Generic;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// The part of an animator controller asset that the code waits on: a cue (a trigger set or a
    /// state played) enters a tagged state, which plays through in the given time and then holds, or
    /// goes on to another tagged state. A default state (no cue) plays each time the object is enabled.
    /// </summary>
    public class AnimatorStates : MonoBehaviour
    {
        [Serializable]
        class Rule
        {
            public string cue, tag, next;
            public float seconds;
        }

        // Kept by the copy that Instantiate makes, as a controller asset is shared by a prefab's copies.
        [SerializeField]
        List<Rule> rules = new List<Rule>();
        Rule playing;
        float elapsed;

        /// <summary>
        /// Hands every animator's cues to the AnimatorStates beside it.
        /// </summary>
        public static void Listen()
        {
            Animator.Cue = (animator, cue) =>
            {
                AnimatorStates states = animator.GetComponent<AnimatorStates>();
                if (states)
                {
                    states.Play(animator, cue);
                }
            };
        }

        public AnimatorStates On(string cue, string tag, float seconds, string next = null)
        {
            rules.Add(new Rule { cue = cue, tag = tag, seconds = seconds, next = next });
            return this;
        }

        public AnimatorStates Default(string tag, float seconds)
        {
            return On(null, tag, seconds);
        }

        void OnEnable()
        {
            Play(GetComponent<Animator>(), null);
        }

        void Play(Animator animator, string cue)
        {
            Rule rule = rules.Find(r => r.cue == cue);
            if (rule != null)
            {
                playing = rule;
                elapsed = 0;
                animator.EnterState(rule.tag, 0);
            }
        }

        void Update()
        {
            if (playing == null)
            {
                return;
            }
            elapsed += Time.deltaTime;
            if (elapsed >= playing.seconds)
            {
                GetComponent<Animator>().EnterState(playing.next ?? playing.tag, 1);
                playing = null;
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Play
{
    /// <summary>
    /// The part of an animator controller asset that the code waits on: a cue (a trigger set or a
    /// state played) enters a tagged state, which plays through in the given time and then holds, or
    /// goes on to another tagged state.
    /// </summary>
    public class AnimatorStates : MonoBehaviour
    {
        class Rule
        {
            public string cue, tag, next;
            public float seconds;
        }

        readonly List<Rule> rules = new List<Rule>();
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

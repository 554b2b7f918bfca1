/*
 * Keeps a UI group hidden until a bound begin event fires, then fades its CanvasGroup alpha across
 * a range, scales a set of objects in along a curve and runs a bound command. Start registers up
 * to three bindings that supply two UnityEvent<bool> sources and the command, and the event
 * handlers only flip the isIgnore and beginFade flags. Update reads those flags every frame and
 * runs the fade timer, then the scale timer. After that, isIgnore goes false and the group stays
 * fully shown.
 */
namespace Gravity.DataBinding
{
    using UnityEngine;
    using UnityEngine.Events;
    using System.Collections.Generic;

    public class FadeInBinder : MonoBehaviour
    {
        public string beginFadeSourcePath;
        public string fadeInSourcePath;
        public string commandSourcePath;
        public float durationTime = 3;
        public float scaleDuration = 0.3f;
        public float alphaIntervalMin;
        public float alphaIntervalMax;
        public GameObject[] gameObjects;
        public AnimationCurve scaleSize;

        private CanvasGroup canvasGroup;
        private Timer timer;
        private Timer scaleTimer;
        private Binding fadeInBinding;
        private Binding commandBinding;
        private Binding beginBinding;
        private List<IBinding> bindings;
        private IDataContext dataContext;
        /// <summary>
        /// False is the fully shown state: Update sets alpha to 1 and shows every object at curve
        /// value 1.
        /// </summary>
        private bool isIgnore;
        private bool canPlay;
        private bool beginFade;
        private UnityEvent<bool> beginTriggerEvent;
        private UnityEvent<bool> ignoreTriggerEvent;
        private ICommand command;

        public bool CanPlay
        {
            get { return canPlay; }
            set
            {
                // Only a change from false to true is stored, and that change calls ScaleFinish.
                // Assigning false has no effect, so the command runs at most once per component.
                if (value && !canPlay)
                {
                    canPlay = value;
                    ScaleFinish();
                }
            }
        }


        public bool BeginFade
        {
            set
            {
                if (value && !beginFade)
                {
                    beginFade = value;
                }
            }
        }




        public UnityEvent<bool> BeginTriggerEvent
        {
            set
            {
                // The handler leaves the old event before joining the new one, so rebinding never
                // attaches it twice. Assigning null, as OnDestroy does, simply detaches it.
                if (beginTriggerEvent != null)
                {
                    beginTriggerEvent.RemoveListener(SetBeginTrigger);
                }

                if (value != null)
                {
                    value.AddListener(SetBeginTrigger);
                }

                beginTriggerEvent = value;
            }
        }





        public UnityEvent<bool> IgnoreTriggerEvent
        {
            set
            {
                if (ignoreTriggerEvent != null)
                {
                    ignoreTriggerEvent.RemoveListener(SetIgnoreTrigger);
                }

                if (value != null)
                {
                    value.AddListener(SetIgnoreTrigger);
                }

                ignoreTriggerEvent = value;
            }
        }

        public ICommand Command
        {
            set
            {
                command = value;
            }
        }

        void Start()
        {
            CreateBinding();
            dataContext = BindingUtility.FindDataContext(transform);
            if (dataContext == null)
            {
                Debug.LogError("Failed to find DataContext", gameObject);
            }
            else
            {
                dataContext.AddBinding(bindings);
            }
            GetCanvas();

        }

        void Update()
        {
            if (!isIgnore)
            {
                canvasGroup.alpha = 1;
                if (gameObjects.Length > 0)
                {
                    foreach (var item in gameObjects)
                    {
                        item.SetActive(true);
                        ScaleItem(item, 1);
                    }
                }
                return;

            }

            if (!beginFade)
            {
                canvasGroup.alpha = 0;
                return;
            }
            if (gameObjects.Length > 0)
            {
                foreach (var item in gameObjects)
                {
                    // This check runs before timer.Update, so objects first appear on the frame
                    // after the fade ends, scaled by the scale timer's position from the previous
                    // frame.
                    if (timer.IsEnd)
                    {
                        item.SetActive(true);
                        ScaleItem(item, scaleTimer.NormalizedTime);
                    }
                    else
                    {
                        item.SetActive(false);
                    }
                }
            }

            timer.Update();
            // Alpha is linear between the two bounds: min 0.2, max 1 and normalized time 0.5 give
            // 0.2 + 0.8 × 0.5 = 0.6.
            var c = (alphaIntervalMax - alphaIntervalMin) * timer.NormalizedTime;
            canvasGroup.alpha = c + alphaIntervalMin;

            if (timer.IsEnd)
            {
                scaleTimer.Update();
                // Once the fade ends, alpha is forced to 1 whatever alphaIntervalMax is, and the
                // first such frame triggers the command through CanPlay.
                canvasGroup.alpha = 1;
                CanPlay = true;
                if (scaleTimer.IsEnd)
                {
                    isIgnore = false;
                }


            }

        }


        void OnDestroy()
        {
            if (dataContext != null)
            {
                dataContext.RemoveBinding(bindings);
            }

            BeginTriggerEvent = null;
            IgnoreTriggerEvent = null;
        }

        private void CreateBinding()
        {
            bindings = new List<IBinding>();

            // Each binding is added only when its path is set, and its property name must match a
            // setter on this class.
            if (!string.IsNullOrEmpty(fadeInSourcePath))
            {
                fadeInBinding = new Binding(fadeInSourcePath, this, "IgnoreTriggerEvent");
                bindings.Add(fadeInBinding);
            }

            if (!string.IsNullOrEmpty(commandSourcePath))
            {
                commandBinding = new Binding(commandSourcePath, this, "Command");
                bindings.Add(commandBinding);
            }

            if (!string.IsNullOrEmpty(beginFadeSourcePath))
            {
                beginBinding = new Binding(beginFadeSourcePath, this, "BeginTriggerEvent");
                bindings.Add(beginBinding);
            }
        }

        private void GetCanvas()
        {
            canvasGroup = new CanvasGroup();
            canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                isIgnore = false;
            }
            timer = new Timer(durationTime, false);
            scaleTimer = new Timer(scaleDuration, false);
        }


        private void ScaleItem(GameObject gameObject, float normalized)
        {
            if (gameObject == null && !gameObject.activeInHierarchy)
            {
                return;
            }

            // The curve is sampled at the clamped time and applied as a uniform scale: a curve
            // value of 0.5 gives localScale (0.5, 0.5, 0.5).
            var n = Mathf.Clamp01(normalized);
            var size = scaleSize.Evaluate(n);
            CanPlay = false;
            gameObject.transform.localScale = Vector3.one * size;

        }


        private void ScaleFinish()
        {
            if (command != null && command.CanExecute())
            {
                command.Execute();
            }
        }


        private void SetBeginTrigger(bool value)
        {
            BeginFade = value;
            // True starts the fade and hides the group. False shows the group at once, though
            // beginFade keeps any earlier true.
            isIgnore = value;
        }

        private void SetIgnoreTrigger(bool value)
        {
            // The fade-in event is inverted: true sends Update to the hidden or fading branches,
            // and false shows the group at once.
            isIgnore = !value;
        }
    }

}

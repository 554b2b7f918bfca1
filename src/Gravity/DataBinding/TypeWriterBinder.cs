/*
 * Reveals bound text on a Text component one character at a time after a delay, with optional
 * bindings for colour, skipping and completion. Each value set through Text is formatted and gets
 * two new timers: a delay timer, during which the text is blank, and a typing timer whose length
 * grows with the text. Update runs the delay, then shows a growing prefix. On completion it sets
 * IsDone and calls the done binding. Setting IsIgnore true makes Update show the whole text and
 * stop typing.
 */
namespace Gravity.DataBinding
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 将文本控件的Text与数据源绑定
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TypeWriterBinder : MonoBehaviour
    {
        ///<summary>数据源地址</summary>
        public string textSourcePath;

        ///<summary>字符串格式化格式</summary>
        public string textFormatString;

        ///<summary>颜色属性绑定</summary>
        public string colorSourcePath = null;

        ///<summary>是否跳过打字机</summary>
        public string ignoreSourcePath;

        ///<summary>是否打字机完成</summary>
        public string doneSourcePath;

        ///<summary>每个字符之间延迟时间</summary>
        public float delayWriteTime = 1f;

        ///<summary>打字机持续时间</summary>
        public float typeDuration = 0.5f;

        string targetText;
        Timer timer;
        Timer delayTimer;
        bool isGetTargetText;
        bool isIgnore;
        Text target;
        List<IBinding> bindingList;
        IDataContext dataContext;
        Binding doneBinding;

        bool isDone;
        public bool IsDone
        {
            get { return isDone; }
            set { isDone = value; }
        }
        public object Text
        {
            set
            {
                SetText(value);
            }
        }

        public bool IsIgnore
        {
            set
            {
                isIgnore = value;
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
                dataContext.AddBinding(bindingList);
            }
        }


        void Update()
        {
            if (isIgnore)
            {
                // While IsIgnore stays true this runs every frame, so text set later is shown
                // whole at once.
                target.text = targetText;
                isGetTargetText = false;
            }

            if (!isGetTargetText)
            {
                return;
            }


            delayTimer.Update();

            if (!delayTimer.IsEnd)
            {
                target.text = string.Empty;
                return;
            }

            timer.Update();
            // The prefix length is the normalized time times the text length, truncated: 10
            // characters at normalized time 0.35 show 3.
            int index = (int)(timer.NormalizedTime * targetText.Length);


            target.text = targetText.Substring(0, index);

            if (timer.IsEnd)
            {
                target.text = targetText;
                isGetTargetText = false;
                isDone = true;
                if (doneBinding != null)
                {
                    // The done binding is asked to update its source while IsDone is true.
                    doneBinding.UpdateSource();
                }

            }


        }


        void SetText(object value)
        {
            if (string.IsNullOrEmpty(textFormatString))
            {
                if (value == null)
                {
                    targetText = null;
                }
                else
                {
                    targetText = value.ToString();
                }
            }
            else
            {
                // The value is passed as argument 0, so a format of "Score: {0}" with value 5
                // gives "Score: 5".
                targetText = string.Format(textFormatString, value);
            }


            // A null or empty result returns before any timers are made or typing is flagged.
            if (string.IsNullOrEmpty(targetText))
            {
                return;
            }
            // Typing time scales with length: 10 characters with typeDuration 0.5 give a timer of
            // length 5.
            timer = new Timer(typeDuration * targetText.Length, false);
            delayTimer = new Timer(delayWriteTime, false);
            isGetTargetText = true;
        }




        void OnDestroy()
        {
            if (dataContext != null)
            {
                dataContext.RemoveBinding(bindingList);
            }
        }

        /// <summary>
        /// 创建绑定
        /// </summary>
        private void CreateBinding()
        {
            target = GetComponent<Text>();
            bindingList = new List<IBinding>();

            // The text binding is created even when textSourcePath is empty, unlike the optional
            // bindings below.
            Binding bind = new Binding(textSourcePath, this, "Text");


            bindingList.Add(bind);

            if (!string.IsNullOrEmpty(colorSourcePath))
            {
                // Colour is bound straight to the Text component's color property, not through
                // this class.
                Binding colorbind = new Binding(colorSourcePath, target, "color");


                bindingList.Add(colorbind);
            }

            if (!string.IsNullOrEmpty(ignoreSourcePath))
            {
                Binding ignorebind = new Binding(ignoreSourcePath, this, "IsIgnore");


                bindingList.Add(ignorebind);
            }


            if (!string.IsNullOrEmpty(doneSourcePath))
            {
                doneBinding = new Binding(doneSourcePath, this, "IsDone");
                bindingList.Add(doneBinding);
            }
        }

    }

}

/*
 * Cross-fades a UI Image to each new sprite delivered by a data binding. The outgoing sprite is
 * copied onto a second Image, which fades out while the main Image fades in over swapDuration.
 * Start builds the timer and then registers one optional binding, with a named value converter, on
 * the Sprite property. The setter prepares each swap, and Update runs the fade until the timer
 * ends.
 */
namespace Gravity.DataBinding
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;


    public class ImageSwapBinder : MonoBehaviour
    {
        ///<summary>数据源地址</summary>
        public string spriteSourcePath;
        ///<summary>属性转换器</summary>
        public string spriteConverterName;


        public Image currentRenderer;
        public Image cacheRender;


        ///<summary>交换持续时间</summary> 
        public float swapDuration = 0.5f;


        ///<summary>绑定对象列表</summary>
        List<IBinding> bindingList;

        ///<summary>数据上下文</summary>
        IDataContext dataContext;

        ///<summary>是否允许交换</summary>
        bool enableSwap;

        Timer timer;

        Sprite sourceSprite;


        ///<summary>数据源值</summary>
        public Sprite Sprite
        {
            get { return sourceSprite; }
            set
            {
                // While no sprite has been recorded yet, the value is shown at once with no fade,
                // and the second Image stays hidden.
                if (sourceSprite == null)
                {
                    sourceSprite = value;
                    currentRenderer.sprite = value;
                    cacheRender.gameObject.SetActive(false);

                    return;
                }
                cacheRender.gameObject.SetActive(true);
                // From here on, the getter returns the sprite that is fading out, not the value
                // just set.
                sourceSprite = currentRenderer.sprite;
                cacheRender.sprite = currentRenderer.sprite;
                currentRenderer.sprite = value;
                // Resetting the timer restarts the fade from the start even if an earlier swap was
                // still running.
                timer.Reset();
                enableSwap = true;

            }
        }




        void Start()
        {
            timer = new Timer(swapDuration, false);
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
            if (!enableSwap)
            {
                return;
            }

            timer.Update();
            var n = timer.NormalizedTime;

            var c = cacheRender.color;
            // Alphas are lerped in opposite directions: at normalized time 0.25 the outgoing image
            // has alpha 0.75 and the incoming one 0.25.
            c.a = Mathf.Lerp(1, 0, n);
            cacheRender.color = c;

            c = currentRenderer.color;
            c.a = Mathf.Lerp(0, 1, n);
            currentRenderer.color = c;

            if (timer.IsEnd)
            {
                enableSwap = false;
                cacheRender.gameObject.SetActive(false);
            }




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
            Image image = GetComponent<Image>();
            bindingList = new List<IBinding>();

            if (!string.IsNullOrEmpty(spriteSourcePath))
            {
                var converter = ValueConverterProvider.Instance.GetValueConverter(spriteConverterName);
                var bind = new Binding(spriteSourcePath, this, "Sprite", converter);
                bindingList.Add(bind);
            }


        }

    }

}

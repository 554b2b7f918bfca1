/*
 * Cross-fades a SpriteRenderer to each new sprite from a data binding, using a second
 * SpriteRenderer to hold the outgoing sprite. Start creates the fade timer and then registers one
 * binding on the Sprite property when spriteSourcePath is set. The setter starts a swap, and
 * Update lerps both alphas until the timer ends, then hides the second renderer.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using UnityEngine;


public class SpriteSwapBinder : MonoBehaviour
{
    ///<summary>数据源地址</summary>
    public string spriteSourcePath;
    ///<summary>属性转换器</summary>
    public string spriteConverterName;


    public SpriteRenderer currentRenderer;
    public SpriteRenderer cacheRender;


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
            // The first assignment, while sourceSprite is still null, shows the sprite directly
            // with no fade.
            if (sourceSprite == null)
            {
                sourceSprite = value;
                currentRenderer.sprite = value;
                cacheRender.gameObject.SetActive(false);

                return;
            }
            cacheRender.gameObject.SetActive(true);
            // sourceSprite now holds the outgoing sprite, so the getter reports it rather than the
            // value just set.
            sourceSprite = currentRenderer.sprite;
            cacheRender.sprite = currentRenderer.sprite;
            currentRenderer.sprite = value;
            timer.Reset();
            enableSwap = true;

        }
    }




    void Start()
    {
        // The timer is built before the binding is registered, so a value delivered during
        // registration finds it ready.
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
        // At normalized time 0.6 the outgoing renderer's alpha is 0.4 and the incoming one's is
        // 0.6.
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
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        bindingList = new List<IBinding>();

        if (!string.IsNullOrEmpty(spriteSourcePath))
        {
            var converter = ValueConverterProvider.Instance.GetValueConverter(spriteConverterName);
            var bind = new Binding(spriteSourcePath, this, "Sprite", converter);
            bindingList.Add(bind);
        }


    }

}

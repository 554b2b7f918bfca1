/*
 * Binds the sprite of this object's SpriteRenderer directly to a data source path, optionally
 * through a value converter looked up by spriteConverterName. The binding list is built in Start
 * and registered with the data context found from this transform, then removed from it in
 * OnDestroy. With no path set, an empty list is registered.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 将SpriteRender的 Sprite 与 数据源 绑定。
/// </summary>
/// 
public class SpriteBinder : MonoBehaviour
{
    ///<summary>数据源地址</summary>
    public string spriteSourcePath;
    ///<summary>属性转换器</summary>
    public string spriteConverterName;

    List<IBinding> bindingList;
    IDataContext dataContext;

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
            // The binding targets the renderer itself, so a new sprite replaces the old one with
            // no fade.
            var bind = new Binding(spriteSourcePath, renderer, "sprite", converter);
            bindingList.Add(bind);
        }


    }
}

using System;
using UnityEngine;

/// <summary>
/// Callbacks for the start, middle and end of an animation. Each is settable and may be null.
/// </summary>
public interface IAnimationEventCallback {

    /// <summary>
    /// 动画事件开始，对应一个事件
    /// </summary>
    Action StartEvent { get; set; }

    /// <summary>
    /// 动画事件发生中，对应一个事件
    /// </summary>
    Action ProcessEvent { get; set; }

    /// <summary>
    /// 动画时间结束，对应一个事件
    /// </summary>
    Action EndEvent { get; set; }
}

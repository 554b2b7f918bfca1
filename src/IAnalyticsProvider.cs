/*
 * A contract for an analytics backend. It is initialized with an app key and a channel. It then
 * reports custom events, payments, purchases, item use, and level start, completion and failure.
 * It also receives the application pause and quit notifications.
 */
using System.Collections.Generic;
using UnityEngine;

//友盟埋点接口
public interface IAnalyticsProvider {
    bool EnableDebug { get; set; }

    //初始化
    void Init(string appKey, string channelId);
    //调用目标事件
    void SendEvent(object obj);

    void SendEvent(string eventName, Dictionary<string, string> dictionary);

    //支付
    void Pay(string currency, decimal cash, string itemType, string itemID, double sourceAmount);   //支付

    //购买
    void Buy(string item, int amount, double price);

    //使用
    void Use(string item, int amount, double price);

    //开始关卡
    void StartLevel(string level);

    //关卡完成
    void CompleteLevel(string level, int starNumber);

    //失败
    void FailLevel(string level);

    void OnApplicationPause(bool isPause);
    //退出
    void OnApplicationQuit();
}

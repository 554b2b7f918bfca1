/*
 * A contract for an ad source: a readiness flag, showing an ad by group and type, reward-video
 * availability, and a close event.
 */
using System;
using UnityEngine;

public interface IAdProvider {

    bool IsReady { get; }
    event Action<AdsResult> CloseEvent;

    //显示AD
    void Show(string adGroupID , AdsType adsType);

    //有无首信广告
    bool IsRewardVideoAvailable(string adGroupID);
}

/*
 * IAdProvider that is always ready and, on Show, raises CloseEvent with Finished at once.
 */
using System;

public class DummyProvider : IAdProvider
{
    public event Action<AdsResult> CloseEvent;

    public bool IsReady
    {
        get { return true; }
    }

    public void Show(string adGroupID, AdsType adsType)
    {
        this.CloseEvent(AdsResult.Finished);
    }

    public bool IsRewardVideoAvailable(string adGroupID)
    {
        return true;
    }
}

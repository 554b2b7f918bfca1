/*
 * Presents one daily level mission. The constructor resolves the level data from the mission ID.
 * The name and description are looked up in the daily-level description table on every read and
 * then localized. IsComplete reads the message's state live, and OnLanguageChanged re-raises every
 * property.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.DOB;

public class DailyLevelItemModel : Gravity.DataBinding.BindableObject
{
    private Gravity.DOB.MissionMessage nestMissionMsg;
    private Gravity.DOB.LevelData nestLevelData;

    public DailyLevelItemModel(Gravity.DOB.MissionMessage msg)
    {
        this.nestMissionMsg = msg;
        // The mission ID is used directly as the key for the level data lookup.
        this.nestLevelData = GameDataSet.Instance.GetLevelData(msg.MissionID);
    }

    public Gravity.DOB.MissionMessage NestMissionMsg
    {
        get
        {
            return this.nestMissionMsg;
        }
    }
    
    public string ItemName
    {
        get
        {
            // The description record is fetched again on each read, by the level ID of the
            // resolved level data.
            DailyLevelItem data = GameDataSet.Instance.GetDailyLevelDescription(this.nestLevelData.LevelID);
            return Localization.Instance.Get(data.LevelName);
        }
    }
    public string ItemDescription
    {
        get
        {
            DailyLevelItem data = GameDataSet.Instance.GetDailyLevelDescription(this.nestLevelData.LevelID);
            return Localization.Instance.Get(data.LevelDescription);
        }
    }
    public bool IsComplete
    {
        // Any state other than Uncompleted counts as complete, including the claimed state.
        get { return this.nestMissionMsg.State != MissionState.Uncompleted; }
    }
    public void OnLanguageChanged()
    {
        this.NotifyAllPropertiesChanged();
    }
}

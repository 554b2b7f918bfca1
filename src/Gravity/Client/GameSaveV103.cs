/*
 * Describes save format 1.0.3. Update migrates from 1.0.2 by cloning its documents and then adding
 * empty endless-mode state from the endless level data. It adds a locked, zero-star state for the
 * first endless chapter, a zeroed state for each endless level, and an uncompleted mission entry
 * for each endless mission.
 */
using UnityEngine;
using Gravity.DOB;

namespace Gravity.Client
{
    public class GameSaveV103 : Gravity.DOB.IGameSave
    {
        public Gravity.DOB.Player playerDoc;
        public Gravity.DOB.Inventory inventoryDoc;
        public Gravity.DOB.State stateDoc;

        public string VersionString
        {
            get { return "1.0.3"; }
        }

        public void Load()
        {
            var db = Gravity.DOB.DatabaseService.Instance;
            playerDoc = db.LoadFromJson<Gravity.DOB.Player>(db.PlayerDocPath);
            inventoryDoc = db.LoadFromJson<Gravity.DOB.Inventory>(db.InventoryDocPath);
            stateDoc = db.LoadFromJson<Gravity.DOB.State>(db.StateDocPath);
        }

        public bool Update(Gravity.DOB.IGameSave last)
        {
            var pre = last as GameSaveV102;
            if(pre == null)
            {
                return false;
            }
            playerDoc = pre.playerDoc.Clone();
            inventoryDoc = pre.inventoryDoc.Clone();
            stateDoc = pre.stateDoc.Clone();
            var endlessDataCache = DataManager.Instance.Load<EndlessDataContainer>("Common/EndlessLevelData");
            // Only the first entry in ChapterDataItems is used, so the data must contain at least
            // one chapter.
            var chapterState = new LevelChapterState{LevelChapterID = endlessDataCache.ChapterDataItems[0].ChapterID, LevelChapterStarNumber = 0, UnlockState = LevelUnlockState.Locked};
            // Dictionary.Add throws if the state document already holds this chapter ID, and the
            // exception leaves Update.
            stateDoc.LevelChapterStates.Add(endlessDataCache.ChapterDataItems[0].ChapterID, chapterState);
            foreach(var item in endlessDataCache.LevelDataItems)
            {
                // Each endless level starts with no challenges, no passed level and empty card
                // slot and play flags.
                var endlessLevelState = new EndlessLevelState{LevelID = item.ItemID, ChallengeCount = 0, BestPassedLevel = 0, CardSlotFlag = CardSlotItem.None, PlayFlag = CardSlotItem.None};
                stateDoc.EndlessLevelStates.Add(item.ItemID, endlessLevelState);
            }
            foreach(var item in endlessDataCache.MissionItems)
            {
                // Missions start uncompleted with a current value of 0; a repeated MissionID would
                // make the Add below throw.
                var endlessMissionMessage = new MissionMessage{MissionID = item.MissionID, CurrentValue = 0, State = MissionState.Uncompleted};
                stateDoc.EndlessMissions.Add(item.MissionID, endlessMissionMessage);
            }

            return true;
        }

        public void Setup()
        {            
            var db = Gravity.DOB.DatabaseService.Instance;
            db.playerDoc = playerDoc.Clone();
            db.inventoryDoc = inventoryDoc.Clone();
            db.stateDoc = stateDoc.Clone();
        }
    }
}

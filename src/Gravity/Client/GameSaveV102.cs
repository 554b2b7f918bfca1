/*
 * Describes save format 1.0.2. Update migrates from 1.0.1 by setting every card count to zero and
 * then building the counts again from level progress. For each level state that has level data, it
 * adds the best collect count to that level's card, creating the card if needed. For three-star
 * levels whose card has item data, it also sets the level's card slot bit on its page once the
 * card count reaches the unlock amount. Exceptions inside that loop are logged, and the migration
 * still reports success.
 */
using UnityEngine;
using System.Collections.Generic;
using Gravity.DOB;

namespace Gravity.Client
{
    public class GameSaveV102 : Gravity.DOB.IGameSave
    {
        public Gravity.DOB.Player playerDoc;
        public Gravity.DOB.Inventory inventoryDoc;
        public Gravity.DOB.State stateDoc;

        public string VersionString
        {
            get { return "1.0.2"; }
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
            var pre = last as GameSaveV101;
            if(pre == null)
            {
                return false;
            }
            playerDoc = pre.playerDoc.Clone();
            inventoryDoc = pre.inventoryDoc.Clone();
            stateDoc = pre.stateDoc.Clone();

            foreach(var pair in inventoryDoc.CardItems)
            {
                // Zeroing first means the totals below come only from level states.
                pair.Value.Count = 0;
            }

            var cached = DataManager.Instance.Load<LevelContainer>("Common/LevelData");
            Dictionary<int, LevelData> tempLevelData = new Dictionary<int, LevelData>();
            // Dictionary.Add throws on a duplicate LevelID; this is outside the try, so the
            // exception leaves Update.
            foreach(var levelData in cached.Levels)
            {
                tempLevelData.Add(levelData.LevelID, levelData);
            }
            var cardItemCache = DataManager.Instance.Load<CardItemContainer>("Common/CardItemData");
            Dictionary<string, CardItemData> cardItemDataDic = new Dictionary<string, CardItemData>();
            foreach (var item in cardItemCache.CardItems)
            {
                // Duplicate item IDs throw here in the same way, outside the try.
                cardItemDataDic.Add(item.ItemID, item);
            }
            try
            {
                // Level states with no matching level data are skipped, and their collect counts
                // add nothing.
                foreach(var pair in stateDoc.LevelStates)
                {
                    LevelData addCardData = null;
                    if(!tempLevelData.TryGetValue(pair.Key, out addCardData))
                    {
                        continue;
                    }

                    if(inventoryDoc.CardItems.ContainsKey(addCardData.CardAssetName))
                    {
                        // Example: two levels sharing card X, with best counts 3 and 5, give X a
                        // count of 8.
                        inventoryDoc.CardItems[addCardData.CardAssetName].Count += pair.Value.BestCollectItemCount;
                    }
                    else
                    {
                        inventoryDoc.CardItems.Add(addCardData.CardAssetName, new CardItem(){ItemID = addCardData.CardAssetName, Count = pair.Value.BestCollectItemCount});
                    }

                    if(pair.Value.BestStarLevel != LevelStarNumber.Three)
                    {
                        continue;
                    }                    
                    CardItemData carditemCache = null;
                    // This is the same card entry just updated, so its count is the total added so
                    // far in iteration order, not the final total.
                    var player = inventoryDoc.CardItems[addCardData.CardAssetName];
                    if(!cardItemDataDic.TryGetValue(addCardData.CardAssetName, out carditemCache))
                    {
                        continue;
                    }
                    // The indexer throws if the page is missing; the catch then ends the loop, and
                    // any remaining levels are not processed.
                    var pageStates = stateDoc.LevelPageStates[addCardData.PageID];
                    // Example: a level flag of 2 and a page flag of 1 share no bits, so with count
                    // 8 and amount 5 the page becomes 3.
                    if((addCardData.CardSlotFlag & pageStates.CardSlotFlag) != 0 || player.Count < carditemCache.UnlockCardInfo.Amount)
                    {
                        continue;
                    }
                    pageStates.CardSlotFlag |= addCardData.CardSlotFlag;
                }
            }
            catch(System.Exception e)
            {
                // After an error the documents keep whatever was rebuilt up to that point, because
                // the method still returns true below.
                Debug.LogError(e);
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

/*
 * Describes save format 1.0.1. Load reads the three documents when a save is already at this
 * version. Update migrates from 1.0.0 only: it takes clones of that save's documents and clears
 * IsNew on every character item. Setup then hands clones of the result to the database service.
 */
namespace Gravity.Client
{
    public class GameSaveV101 : Gravity.DOB.IGameSave
    {
        public Gravity.DOB.Player playerDoc;
        public Gravity.DOB.Inventory inventoryDoc;
        public Gravity.DOB.State stateDoc;

        public string VersionString
        {
            get { return "1.0.1"; }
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
            var pre = last as GameSaveV100;
            // The as cast yields null for null or for any other save type, so an upgrade can only
            // start from a GameSaveV100.
            if(pre == null)
            {
                return false;
            }
            
            // The documents are taken from the previous version rather than from Load, so a
            // migrated save never reads the JSON files again here.
            playerDoc = pre.playerDoc.Clone();
            inventoryDoc = pre.inventoryDoc.Clone();
            stateDoc = pre.stateDoc.Clone();

            // Change IsNew default value from true to false.
            foreach(var pair in inventoryDoc.CharacterItems.Values)
            {
                pair.IsNew = false;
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

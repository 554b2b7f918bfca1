/*
 * Describes save format 1.0.0, the oldest version in the chain. Load reads the player, inventory
 * and state documents from their JSON paths, and Setup gives the database service the Clone()
 * result of each one.
 */
namespace Gravity.Client
{
    public class GameSaveV100 : Gravity.DOB.IGameSave
    {
        public Gravity.DOB.Player playerDoc;
        public Gravity.DOB.Inventory inventoryDoc;
        public Gravity.DOB.State stateDoc;

        public string VersionString
        {
            get { return "1.0.0"; }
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
            // Returns true without reading last; this version takes in nothing from an older one,
            // so its documents come only from Load.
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

/*
 * Bundles a player, inventory, state and version into one record.
 */
namespace Gravity.DOB
{
	public class NewUserData
	{
		public Player player;
		public Inventory inventory;
		public State state;
		public Version version;
	}
}

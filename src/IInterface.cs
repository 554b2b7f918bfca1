/*
 * Item contracts. IItem exposes the type, ID, name, icon names and a click command.
 * IBagItemCollect adds descriptions, a count, grade icons, a sell price and a second click
 * command.
 */
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;

public interface IItem {
	ItemType ItemType { get; }
	string ItemID { get; }
	string IconName { get; }
	string Name { get; }
	string IconBgName { get; }
	ICommand ClickIconCommand { get; set; }
}

public interface IBagItemCollect :IItem {
	string Desc { get; }
	string BagDesc { get; }
	int Count { get; }
	bool IsUseGradeIcon { get; }
	string GradeIconName { get; }
	string GradeImageName { get; }
	int SellPrices { get; }
	ICommand ClickCommand { get; set; }
}

/*
 * Data model for items and weapons. Weapon adds attack and defence to Item, and DataSet holds both
 * as lists, arrays and dictionaries. Attributes from the imported ExcelSerializer namespace
 * annotate fields with display names and a comment.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gravity;
using Gravity.ExcelSerializer;

public class Item
{
	public int id;

	[DisplayName("名字")]
	public string name;
}

public class Weapon : Item
{
	[DisplayName("攻击力")]
	[Comment("用于角色普通攻击")]
	public float attack;

	[DisplayName("防御力")]
	public float defence;
}

public class DataSet
{
	public List<Item> items;
	public List<Weapon> weapons;

	public Item[] itemArrays;
	public Weapon[] weaponArrays;
	public Dictionary<string, Item> itemDictionary;
	public Dictionary<int, Weapon> weaponDictionary;
}

/*
 * Value record for one item, including its type, price and a list of item types in Parts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public struct ItemInfo
{
	public int ID;
	public string ItemID;
	public string Name;
	public ItemType Type;
	public int Price;
	public int Gender;
	public List<ItemType> Parts;
	public int isNew;
    public int Show;
}

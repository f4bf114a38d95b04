/*
 * Serializable record for one store entry. It holds costs, build time, required level and
 * placement values, plus an item type. Runtime fields hold its icon and prefab, and boolean flags
 * mark its ownership and elf availability.
 */
using UnityEngine;
using System;


[System.Serializable]
public class StoreItem
{
	public string Name;
	public string Desc;
	public string PrefabName;
	public int BellCost;
	public int StarCost;
	public System.TimeSpan BuildTime;
	public float MicroTransCost;
	public int RequiredLevel;
	public float angle;
	public float x;
	public float scalar;

	public Texture2D icon;
	public bool selected;
	public GameObject prefab;
	public int PlaceID;

	public int BellsGranted;
	public enum ItemType { Building, Decoration, StarPackage, BellPackage };
	public ItemType Type;

	public bool IsUnique;
	public bool AlreadyOwned;
	public bool NotEnoughElves;
	public bool ElfHouseLevelTooLow;
	public bool NoAvailableElves;
	public string ToolID;
	public string DisplayDesc;
}

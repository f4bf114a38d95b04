/*
 * Turns an exported XML game-data file into lookup tables held in static state. Load deserializes
 * the asset into the CrafterExportData tree and then flattens it: each main category becomes a
 * SubCategory whose property dictionary merges all its layout items, grouped in Categories under
 * its world name. GetGroup, GetSingleItem and GetItemProperty then answer filter strings of the
 * form "World" or "World:Field:Value", and return nothing useful until a Load has succeeded.
 * SubCategory.Assign copies one property onto a same-named public field of any object by
 * reflection, parsing the text to the field's type.
 */
#region Using statements

using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using UnityEngine;


#endregion

#region Auto-generated classes

/// <summary>
/// Mirrors the exported XML: XmlSerializer maps elements to these public fields by name, so
/// renaming a field changes which elements are read.
/// </summary>
[Serializable]
public class CrafterExportData
{
    public List<MainCategoryDataItems> WorldData;
}
[Serializable]
public class MainCategoryDataItems
{
	public string Name;
	public List<MainCategoryData> MainCategoryItems = new List<MainCategoryData>();
}
[Serializable]
public class MainCategoryData
{
	public string Name;
	public string UniqueID;
    public List<SubCategoryData> SubCategoryItems = new List<SubCategoryData>();
}
[Serializable]
public class SubCategoryData
{
    public List<LayoutItemData> Items = new List<LayoutItemData>();
}
[Serializable]
public class LayoutItemData
{
    public string LayoutItemName;
    public string Data;
}
#endregion

[Serializable]
public class RayAndHit {
	public Ray ray;
	public RaycastHit hit;
	
	public RayAndHit(Ray ray, RaycastHit hit) {
		this.ray = ray;
		this.hit = hit;
	}
}

public class Category {
	public Dictionary<string, List<SubCategory>> m_Dict;
	
	public Category() {
		m_Dict = new Dictionary<string, List<SubCategory>>();
	}
}

public class SubCategory {
	public string Name;
	public string UniqueID;
	public Dictionary<string, string> m_Dict;
	
	public SubCategory() {
		m_Dict = new Dictionary<string, string>();
	}
	
	public string GetProp(string name) {
		if (m_Dict.ContainsKey(name))
			return m_Dict[name];
		return string.Empty;
	}
	/// <summary>
	/// Splits a colon-separated value into floats with the invariant culture, e.g. "1.5:3" gives
	/// [1.5, 3]. A part that fails to parse stays 0, and a missing or empty property yields a
	/// one-element array holding 0, plus a warning.
	/// </summary>
	public float[] GetPropAsRange(string name) {
		var result = new float[1];
		var prop = GetProp(name);
		if (!string.IsNullOrEmpty(prop)) {
			var ranges = prop.Split(':');
			result = new float[ranges.Length];
			for (int i = 0; i < ranges.Length; i++) {
				float.TryParse(ranges[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]);
			}
		} else {
			Debug.LogWarning("GetPropAsRange: Property + " + name + " Not found");
		}
		return result; 
	}
	
	static Dictionary<string, int> kd;
	/// <summary>
	/// The field is found by the alias or, without one, by toolProperty with spaces removed, so
	/// "Move Speed" sets MoveSpeed; the value is always read under toolProperty. A failed parse
	/// stores the type's default (0, false or a zero TimeSpan), and field types outside the switch
	/// are only reported.
	/// </summary>
	public void Assign(string toolProperty, object dataObject, string gameAlias = null) { //if gameAlias is null we will strip toolProperty of spaces
		string fieldName = toolProperty;
		if (string.IsNullOrEmpty(gameAlias))
			fieldName = toolProperty.Replace(" ", string.Empty);
		else {
			fieldName = gameAlias;
		}
		
		var type = dataObject.GetType();
		var typeField = type.GetField(fieldName);
		if (typeField != null) {
			var val = GetProp(toolProperty);
			
			switch (typeField.FieldType.Name) {
				case "String":
					typeField.SetValue(dataObject, val);
					break;
				case "Int32":
					int intRes;
					int.TryParse(val, out intRes);
					typeField.SetValue(dataObject, intRes);
					break;
				case "Single":
					float floatRes;
					float.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out floatRes);
					typeField.SetValue(dataObject, floatRes);
					break;
				case "Boolean":
					bool boolRes;
					bool.TryParse(val, out boolRes);
					typeField.SetValue(dataObject, boolRes);
					break;
				case "Single[]":
					typeField.SetValue(dataObject, GetPropAsRange(toolProperty));
					break;
				case "TimeSpan":
					TimeSpan timeSpanRes;
					TimeSpan.TryParse(val, out timeSpanRes);
					typeField.SetValue(dataObject, timeSpanRes);
					break;
				default:
					GameUtil.PrintVars("Variable Type: " + typeField.FieldType.Name + " NOT FOUND");
					break;
			}
		} else {
			GameUtil.PrintVars("Field: " + fieldName + " NOT FOUND");
		}
	}
	
	public override string ToString() {
		return this.Name;
	}

	/// <summary>
	/// Lets callers write if (item) to test for null; GetSingleItem returns null when nothing
	/// matches.
	/// </summary>
	public static implicit operator bool(SubCategory a) {
		return a != null;
	}
}

public class GenericEditor : MonoBehaviour {
	public TextAsset GameDataXmlFile;
	
	public static List<MainCategoryData> Cached_ItemList;
	
	public static bool LOADED = false;
	
	public static Category Categories;
	
    public bool Load(){
        TextAsset importFile = GameDataXmlFile;
		// Without an assigned asset nothing is loaded, and the static tables keep their previous
		// contents.
		if (importFile == null)
		{
		    print("Error: Game Data XML file not assigned.  Assign GameDataXmlFile in the Unity editor.");
            return false;
		}
		
		CrafterExportData deserializedProject;
		try
		{
			MemoryStream tmpStream = new MemoryStream(importFile.bytes);
			XmlSerializer deserializer = new XmlSerializer(typeof(CrafterExportData));
			deserializedProject = (CrafterExportData)deserializer.Deserialize(tmpStream);
			// LOADED is set as soon as deserialization succeeds; a parse failure is printed and
			// returns false.
			LOADED = true; 
		}
		catch (Exception beegException)
		{
			print(beegException);
			return false;
		}
		
		// Categories is rebuilt on each successful load, replacing any earlier tables.
		Categories = new Category();
		
		foreach (MainCategoryDataItems WorldItems in deserializedProject.WorldData) {
			
			foreach (MainCategoryData mainCategory in WorldItems.MainCategoryItems) {
				//MainCategoryData - Main Category the Category ex ( Platform ) 
				//WorldItems.Name - the world name
				SubCategory subCat = new SubCategory();
				subCat.UniqueID = mainCategory.UniqueID;
				subCat.Name = mainCategory.Name;
				
				foreach (SubCategoryData subCategory in mainCategory.SubCategoryItems) {
					//LayoutItemData - the platform item with each property
					foreach (LayoutItemData item in subCategory.Items) {
						// A property name repeated within one main category keeps its first value.
						if(!subCat.m_Dict.ContainsKey(item.LayoutItemName)) {
							subCat.m_Dict.Add( item.LayoutItemName , item.Data );
						}						
					}
				}
				
				// Worlds with the same name share one list.
				if(Categories.m_Dict.ContainsKey(WorldItems.Name)) {
					Categories.m_Dict[WorldItems.Name].Add(subCat);
				} else {
					Categories.m_Dict.Add(WorldItems.Name, new List<SubCategory>(){subCat});
				}
			}
		}
		return true;
	}
	
	public static List<SubCategory> GetGroup(string categoryName) {
		var list = new List<SubCategory>();
		
		if (!LOADED) {
			Debug.LogWarning("No Game Data Exists: " + categoryName);
			return list;
		}
		
		// "Group_Text" or "Group_Text:Name" returns the world's whole list, which is the stored
		// list itself rather than a copy. "Group_Text:Name:Intro" returns only the items whose
		// Name property is "Intro", and parts after the third are ignored. An unloaded table or an
		// unknown world gives an empty list.
		var split = categoryName.Split(':');
		List<SubCategory> result;
		if (Categories.m_Dict.ContainsKey(split[0])) {
			result = Categories.m_Dict[split[0]];
		} else {
			return list;
		}
		if (split.Length <= 2) {
			return result;
		}
		var field = split[1];
		var val = split[2];
		// A uniqueid field is matched against the SubCategory's UniqueID rather than a property,
		// and the search returns at the first hit.
		if (field.ToLower() == "uniqueid") {
			foreach (var item in result) {
				if (item.UniqueID == val) {
					list.Add(item);
					return list;
				}
			}
		}
		foreach (var item in result) {
			if (item.m_Dict.ContainsKey(field) && item.m_Dict[field] == val) {
				list.Add(item);
			}
		}
		
		return list;
	}
	
	// HACK - sorta useless - but would require a bunch of work to remove
	public static SubCategory GetSingleItem(string itemFilter) {
		var list = GetGroup(itemFilter);
		if (list == null || list.Count <= 0)
			return null;
		return list[0];
	}
	
	/// <summary>
	/// Returns null when no item matches, and an empty string when the item lacks the property.
	/// </summary>
	public static string GetItemProperty(string itemFilter, string propertyName) {
		var obj = GetSingleItem(itemFilter);
		if (obj == null)
			return null;
		return obj.GetProp(propertyName);
	}
}

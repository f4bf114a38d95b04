/*
 * Static helpers read values from parsed JSON dictionaries, and each throws if the key is missing
 * or the value has the wrong type.
 */
using System.Collections.Generic;

public class MFAPIHelper
{
	public static Dictionary<string, object> GetDictionary(Dictionary<string, object> dict, string key)
	{
		return (Dictionary<string, object>)dict[key];
	}

	public static string GetId(Dictionary<string, object> dict)
	{
		// Expects "_id" to hold an object whose "$oid" entry is the id text.
		Dictionary<string, object> idObject = (Dictionary<string, object>)dict["_id"];
		return idObject["$oid"].ToString();
	}

	public static float GetFloat(string key, Dictionary<string, object> dict)
	{
		// Parses the value's text with the current culture, so numbers and numeric strings both
		// work.
		return float.Parse(dict[key].ToString());
	}

	public static int GetInt(string key, Dictionary<string, object> dict)
	{
		return int.Parse(dict[key].ToString());
	}
}

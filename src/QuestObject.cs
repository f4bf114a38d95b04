using UnityEngine;

/// <summary>
/// A quest item lying in the village, saved so it is spawned again at the same place.
/// </summary>
[System.Serializable]
public class QuestObject
{
	public Vector3 Position;
	// Loaded from Resources "ExploreCollect/" + PrefabName.
	public string PrefabName = string.Empty;
}

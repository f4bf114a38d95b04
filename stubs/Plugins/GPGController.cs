// Stands in for the Google Play Games achievements controller (GPGController): progress per
// achievement id kept in memory; an achievement is complete at 100.
using System.Collections.Generic;
using UnityEngine;

public class GPGController : MonoBehaviour
{
	static GPGController instance;
	readonly Dictionary<string, float> progress = new Dictionary<string, float>();

	public static GPGController i()
	{
		if (instance == null)
		{
			instance = (GPGController)FindObjectOfType(typeof(GPGController));
			if (instance == null)
			{
				GameObject go = new GameObject("GPGController");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<GPGController>();
			}
		}
		return instance;
	}

	/// <summary>Adds p percent to the achievement, up to 100.</summary>
	public void AddAchievementProgress(string id, float p)
	{
		bool wasComplete = IsAchievementComplete(id);
		float now;
		progress.TryGetValue(id, out now);
		progress[id] = Mathf.Min(100f, now + p);
		if (!wasComplete && IsAchievementComplete(id)) Debug.Log("Achievement unlocked: " + id);
	}

	public bool IsAchievementComplete(string id)
	{
		float now;
		return progress.TryGetValue(id, out now) && now >= 100f;
	}
}

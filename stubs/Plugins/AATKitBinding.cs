// Stands in for the AATKit ads plug-in binding (AATKitBinding): placements always have an ad; its
// events reach the object named in Init by SendMessage, one frame after the call, as the SDK's do.
// A placement whose id names a reward ("Reward" in it) pays OnUserEarnedIncentive when shown.
using System.Collections.Generic;
using UnityEngine;

public static class AATKitBinding
{
	public enum PlacementSize { Fullscreen }

	static string listener;
	static readonly HashSet<string> placements = new HashSet<string>();
	static readonly HashSet<string> autoReload = new HashSet<string>();
	static readonly HashSet<string> loaded = new HashSet<string>();
	static readonly Queue<string[]> events = new Queue<string[]>();
	static Delivery delivery;

	public static string GetVersion() { return "stand-in 1.0"; }

	public static void Init(string objectName)
	{
		listener = objectName;
		if (delivery == null)
		{
			GameObject go = new GameObject("AATKitBinding");
			Object.DontDestroyOnLoad(go);
			delivery = go.AddComponent<Delivery>();
			events.Clear(); // a new engine is a new app start: nothing of the last one is delivered
			loaded.Clear();
		}
	}

	public static void CreatePlacement(string id, PlacementSize size) { placements.Add(id); }

	public static void StartPlacementAutoReload(string id)
	{
		if (!placements.Contains(id)) return;
		autoReload.Add(id);
		Load(id);
	}

	public static void ShowPlacement(string id)
	{
		if (!loaded.Remove(id))
		{
			Send("OnShowingEmpty", id);
			return;
		}
		Send("OnPauseForAd", id);
		if (id.ToLowerInvariant().Contains("reward")) Send("OnUserEarnedIncentive", id);
		Send("OnResumeAfterAd", id);
		if (autoReload.Contains(id)) Load(id);
	}

	static void Load(string id)
	{
		loaded.Add(id);
		Send("OnHaveAd", id);
	}

	static void Send(string method, string id) { events.Enqueue(new string[] { method, id }); }

	class Delivery : MonoBehaviour
	{
		void Update()
		{
			while (events.Count > 0)
			{
				string[] e = events.Dequeue();
				GameObject target = GameObject.Find(listener);
				if (target) target.SendMessage(e[0], e[1]);
			}
		}
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's whole saved game. LitJson writes and reads it (GameScript.Save/Load) and the older
/// text loader fills it by reflection, so it holds public fields only and the constructor creates
/// every list the loaders fill.
/// </summary>
public class SaveData
{
	/// <summary>
	/// One building of the village map. Strings start empty, as Unity serializes them for the
	/// default village edited in the inspector.
	/// </summary>
	[Serializable]
	public class MiniBuildInfo
	{
		public string toolID = string.Empty;
		public int orientation;
		// A GridMapObject.buildingState stored as int.
		public int state;
		public Vector3 pos;
		public int tappableRank;
		public int tappableExp;
		public float tappableFailure;
		public float tappableTime;
		public float timerCollect;
		public float timerConstruct;
		public float timerCreate;
		public float timerCreateTotal;
		public float constructTime;
		public int toyID;
		public string toyToolID = string.Empty;
		public int awardBells;
		public int awardXP;
		public string GUID = string.Empty;
	}

	public int m_Level = 1;
	public int m_Exp;
	public int m_total_xp;
	public int m_xpNextLevel;
	public int m_bells;
	public int m_stars;
	public int m_elfNumber;
	public int m_grumpNumber;
	public int m_toysBuilt;
	// One bit per unlocked map area.
	public int m_unlock;
	public float grumpkinAttackCountdown;
	public Vector3 m_camTarg;
	public string m_saveTime = string.Empty;

	public List<MiniBuildInfo> m_mapList;
	public List<QuestStatus> m_QuestStatusList;
	public List<QuestObject> m_QuestObjects;
	// Indexed by GameScript.minigames: the time until which that game stays locked.
	public List<string> MiniGameAvailable;

	public string LastSantaQuest = string.Empty;
	public string LastSantaOfferedQuest = string.Empty;
	public string LastListQuest = string.Empty;
	public string LastListOfferedQuest = string.Empty;

	public bool option_musicON = true;
	public bool option_soundON = true;
	public float option_musicVol = 1.0f;
	public float option_soundVol = 1.0f;
	// Holds the sound volume while the village mutes it during loading.
	public float storeSoundVol = 1.0f;

	public bool reviewed;
	public int FeatureAppRequests;
	public string FeatureAppLastReset = string.Empty;
	public int ServedGarraRo;

	public SaveData()
	{
		m_mapList = new List<MiniBuildInfo>();
		m_QuestStatusList = new List<QuestStatus>();
		m_QuestObjects = new List<QuestObject>();
		MiniGameAvailable = new List<string>();
		foreach (GameScript.minigames game in Enum.GetValues(typeof(GameScript.minigames)))
		{
			MiniGameAvailable.Add(string.Empty);
		}
	}
}

/*
 * Shows a quest dialog for one village NPC and lets the player accept the quest or confirm it.
 * Confirming can advance the quest or pay out its reward. Awake finds the GameScript and
 * VillageScript, and Setup then receives the quest, the NPC category and the villageNPC, so Setup
 * must run after Awake. Setup fills the text, reward and progress fields that OnGUI draws each
 * frame. Update and the drawn buttons all end in CloseMenu, which restores the village state and
 * destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestMenu : MonoBehaviour
{
	// Public interface
	public GameObject m_GUIControlsPrefab = null;
	public GUISkin m_GUISkin = null;
	
	// Private Vars
	private VillageScript m_VillageScript = null;
	private GameScript m_GameScript = null;
	
	public SubCategory m_Quest = null;
	public SubCategory m_NPC = null;
	public SubCategory m_Objective = null;
	public QuestStatus m_CurrentStatus = null;
	public villageNPC m_NPCScript = null;

	public string m_QuestName;
	public string m_QuestText;
	public string m_QuestStatusPrefix;
	public string m_QuestStatus;
	public string m_QuestType;
	
	public int m_QuestBellReward = 0;
	public int m_QuestExpReward = 0;
	
	private bool m_HideRewardsDisplay = false;
	private float RightSideMenuStartX = 0.0f;
	
	private bool CloseMenuNow = false;
	
	private bool HasNoButton = false;
	
	/// <summary>
	/// Each value is cast to int and passed to GameUtil.DrawControl, so a name stands for its
	/// position in this list.
	/// </summary>
	enum controls
	{
		Background,
		Header,
		BackButton,
		QuestText,
		BellIcon,
		BellReward,
		ExpReward,
		AcceptText,
		NoButton,
		YesButton,
		YesButtonCentered,
		OKButton,
		StatusText,
		StatusText2,
	}
	
	void Awake()
	{
		// Get a Quest Script reference
		m_GameScript = FindObjectOfType(typeof(GameScript)) as GameScript;	
				
		// Get a reference to the VillageScript Class
		m_VillageScript = FindObjectOfType(typeof(VillageScript)) as VillageScript;
	}

	// Use this for initialization
	void Start ()
	{
		// The village stays in the right-hand menu state until CloseMenu switches it back to
		// playing.
		m_VillageScript.changeVillageState(VillageScript.villageStates.menuRight);
		TutorialDialog.Close();
	}
	
	/// <summary>
	/// Expects values[0] to be the quest, values[1] the NPC category and values[2] the villageNPC
	/// script. It relies on m_GameScript, which Awake sets.
	/// </summary>
	void Setup(System.Object[] values)
	{
		SubCategory Quest = values[0] as SubCategory;
		m_NPC = values[1] as SubCategory;
		m_NPCScript = values[2] as villageNPC;
		
		m_Quest = Quest;
		
		m_CurrentStatus = m_GameScript.GetQuestStatusReference(Quest.UniqueID);
		
		// A quest with no saved status counts as NotStarted. So in the Started and Finished cases
		// below, m_CurrentStatus is known to be non-null.
		QuestStatus.status Status = m_CurrentStatus == null ? QuestStatus.status.NotStarted : m_CurrentStatus.Status;	
		
		m_Objective = GenericEditor.GetSingleItem("Group_QuestObjectives_" + m_Quest.UniqueID);
		if(m_Objective)
		{
			m_QuestType = m_Objective.GetProp("Objective");
		}
			
		m_QuestName = Quest.GetProp("Display Name");
		string DialogType = "e02f9b77-78cc-43dd-8e6d-dde7aace27c1";
		
		// Picks which dialog text to show. A started quest shows one text when this NPC is the
		// quest's target NPC and another text otherwise.
		switch(Status)
		{
		case QuestStatus.status.NotStarted:
			DialogType = "e02f9b77-78cc-43dd-8e6d-dde7aace27c1";
			break;
		
		case QuestStatus.status.Started:
			// Rewards are hidden only while the quest is in progress. They still show before
			// acceptance and at hand-in.
			m_HideRewardsDisplay = true;
			if(!string.IsNullOrEmpty(m_CurrentStatus.TargetNPC) && m_NPC.UniqueID == m_CurrentStatus.TargetNPC)
			{
				DialogType = "7aeb6cab-082f-46af-87fe-24778800d1f7";
			}
			else
			{
				DialogType = "abcc53ab-b4f7-4cd2-bd90-f64a385291a8";
			}
			break;
		
		case QuestStatus.status.Finished:
			DialogType = "2a3b8f79-4bec-4225-9af0-3e07c592fd11";
			break;
		}
		
		//	Get the Quest Text Dialog
		m_QuestText = GenericEditor.GetItemProperty("Group_QuestDialogues_"  + Quest.UniqueID + ":Dialog Type:" + DialogType, "Dialog Text");
		
		//	Rewards
		string rewardLevel = "1-10";
		// Picks the reward band from the player level. For example, level 25 fails the 31 check
		// and passes the 21 check, so it reads "Reward Exp 21-30" and "Reward Bells 21-30". Levels
		// below 11 keep "1-10".
		if(m_GameScript.m_SaveData.m_Level >= 31)
		{
			rewardLevel = "31-40";
		}
		else if(m_GameScript.m_SaveData.m_Level >= 21)
		{
			rewardLevel = "21-30";
		}
		else if(m_GameScript.m_SaveData.m_Level >= 11)
		{
			rewardLevel = "11-20";
		}
		
		// If a property is missing or not numeric, TryParse fails and the reward is left at 0.
		int.TryParse(Quest.GetProp("Reward Exp " + rewardLevel), out m_QuestExpReward);
		int.TryParse(Quest.GetProp("Reward Bells " + rewardLevel), out m_QuestBellReward);
		
		if(m_CurrentStatus != null
		&& m_CurrentStatus.Status == QuestStatus.status.Started)
		{
			m_QuestStatusPrefix = string.Empty;
			m_QuestStatus = string.Empty;
			
			List<SubCategory> QuestObjectives = GenericEditor.GetGroup("Group_QuestObjectives_" + Quest.UniqueID);
			
			
			// AmtDone2 is indexed by objective position. It must hold at least as many entries as
			// this group has objectives, which is what the Yes button guarantees when it creates a
			// status.
			for(int x = 0; x < QuestObjectives.Count; ++x)
			{
				SubCategory QuestObjective = QuestObjectives[x];
				
				switch(m_QuestType)
				{
				case "Make Toys":
					m_QuestStatusPrefix = GameUtil.GetString("Quest_Progress");
					
					//	Type of item we need to make
					SubCategory Requirement = GenericEditor.GetSingleItem("Group_ToyRequirement_" + QuestObjective.UniqueID);
					if(Requirement)
					{
						SubCategory QuestItem = GenericEditor.GetSingleItem("Group_Items:UniqueID:" + Requirement.GetProp("Name"));
						string ItemName = QuestItem.GetProp("Display Name");
						if(!string.IsNullOrEmpty(ItemName))
						{
							// Adds an "s" unless the name already ends in one. For example, with
							// AmtDone2[x] = 3, Amount 5 and name "Kite", the line becomes "3/5
							// Kites".
							if(ItemName[ItemName.Length - 1] != 's')
							{
								ItemName += "s";
							}
						}
						m_QuestStatus += m_CurrentStatus.AmtDone2[x] + "/" + Requirement.GetProp("Amount") + " " + ItemName + "\r\n";
					}
					break;
				
				case "Discover":
					m_QuestStatusPrefix = GameUtil.GetString("Quest_Progress");
					// The value is assigned, not appended, so only the last objective's count
					// remains.
					m_QuestStatus = m_CurrentStatus.AmtDone2[x] + "/" + QuestObjective.GetProp("Amount to collect") + "\r\n";
					break;
				}
			}
		}
		
		//based off of "3be924ca-de30-45c2-b871-ffdf43d0ca75" (secret room santa), user does not get a choice and thus the button won't appear
		HasNoButton = m_NPC.UniqueID != "3be924ca-de30-45c2-b871-ffdf43d0ca75" ||
				 	  m_GameScript.GetQuestStatus("6a55b3b1-126f-4542-a3d1-da08ab61fd75") == QuestStatus.status.Rewarded;
	}
	
	void Update()
	{
		// Only sets a flag, and OnGUI does the closing. RightSideMenuStartX is 0 until the first
		// OnGUI, so before then no on-screen tap can count as outside the menu.
		if( ( m_VillageScript.gs.touchTap && m_VillageScript.gs.touchTapPos.x < RightSideMenuStartX ) || m_VillageScript.gs.BackButtonPressed() )
		{
			CloseMenuNow = true;
		}
	}
	
	void OnGUI()
	{	
		GUI.skin = m_GUISkin;
		// Setup the prefab
		GameUtil.SetControlPrefab(m_GUIControlsPrefab);
		
		// Display a background box
		GameUtil.DrawControl((int)controls.Background);
		
		// The left edge of the background box marks where the menu starts. Update treats taps left
		// of it as taps outside the menu.
		RightSideMenuStartX = GameUtil.m_LastRect.xMin;
		
		// Display the Quest Name
		GameUtil.DrawControl((int)controls.Header, m_QuestName);
		
		// Display the description of the quest (aka Dialog Text)
		GameUtil.DrawControl((int)controls.QuestText, m_QuestText);
		
		// Display the Back Button
		if(GameUtil.DrawControl((int)controls.BackButton) || CloseMenuNow )
		{
			CloseMenu();
		}
		
		if(!m_HideRewardsDisplay)
		{
			//	Display the Bells
			GameUtil.DrawControl((int)controls.BellReward, "\n+" + m_QuestBellReward.ToString());
			
			//	Display the EXP
			GameUtil.DrawControl((int)controls.ExpReward, "EXP\n+" + m_QuestExpReward.ToString());
		
			//	Display the reward header
			GameUtil.DrawControl((int)controls.BellIcon, string.Empty);
		}
		
		//	if the quest is active then draw that progress
		if(m_CurrentStatus != null
		&& m_CurrentStatus.Status == QuestStatus.status.Started)
		{
			GameUtil.DrawControl((int)controls.StatusText, m_QuestStatusPrefix);
			GameUtil.DrawControl((int)controls.StatusText2, m_QuestStatus);
		}
	
		//	Display the 'Accept Quest'/'Yes'/'No'/'OK' Buttons
		if(m_CurrentStatus == null || m_CurrentStatus.Status == QuestStatus.status.NotStarted)
		{
			GameUtil.DrawControl((int)controls.AcceptText);

			//Do not show this button if the character is santa - the player does not get the choice of refusing her
			if(HasNoButton)
			{
				if(GameUtil.DrawControl((int)controls.NoButton))
				{
					CloseMenu();
				}
			}
			
			// Without a No button, the centered Yes layout is used instead.
			if(GameUtil.DrawControl(HasNoButton ? controls.YesButton : controls.YesButtonCentered))
			{
				// Reuses an existing saved status if there is one. Otherwise it creates a status
				// and adds it to the save list.
				QuestStatus Status = m_GameScript.m_SaveData.m_QuestStatusList.Find(x => x.QuestID == m_Quest.UniqueID);
				
				if(Status == null)
				{
					Status = new QuestStatus();
					Status.QuestID = m_Quest.UniqueID;
					// Quests from these two NPC IDs are marked not repeatable.
					Status.Repeatable = m_NPC.UniqueID != "3be924ca-de30-45c2-b871-ffdf43d0ca75" && m_NPC.UniqueID != "03aee4dd-47c9-431c-89e7-87c227c296be";
					
					List<SubCategory> QuestObjectives = GenericEditor.GetGroup("Group_QuestObjectives_" + m_Quest.UniqueID);
					Status.AmtDone2 = new List<int>();
					// Adds one zero counter per objective, matching the AmtDone2[x] lookups in
					// Setup.
					Status.AmtDone2.AddRange(new int[QuestObjectives.Count]);
					m_GameScript.m_SaveData.m_QuestStatusList.Add(Status);
				}
				
				Status.Status = QuestStatus.status.Started;
				// Sets up each quest type. Talk records which NPC to visit, Discover spawns items
				// at the quest giver's position, and Manipulate Building clears the Moved and
				// Rotated flags on every GridMapObject so that only later changes are seen.
				switch(m_QuestType)
				{
				case "Talk":
					SubCategory Requirement = GenericEditor.GetSingleItem("Group_TalkRequirement_" + m_Objective.UniqueID);
					Status.TargetNPC = Requirement.GetProp("Character");
					break;
				
				case "Discover":
					m_VillageScript.SpawnQuestItems(m_Objective, m_NPCScript.transform.position, null);
					break;

				case "Manipulate Building":
					Object[] GridMapObjects = FindObjectsOfType(typeof(GridMapObject));
					foreach(GridMapObject MapObject in GridMapObjects)
					{
						MapObject.Moved = false;
						MapObject.Rotated = false;
					}
					break;
				}
				
				METRIC.SEND("quest|start|" + m_Quest.UniqueID);
				Debug.LogWarning("Start Quest: " + m_QuestName + " (" + Status.QuestID + ")");
				
				CloseMenu();
			}
		}
		else
		{
			if(GameUtil.DrawControl((int)controls.OKButton))
			{
				// A started quest moves to Finished only when this NPC is its target. Otherwise OK
				// just closes the menu.
				switch(m_CurrentStatus.Status)
				{
				case QuestStatus.status.Started:
					if(!string.IsNullOrEmpty(m_CurrentStatus.TargetNPC) && m_NPC.UniqueID == m_CurrentStatus.TargetNPC)
					{
						m_CurrentStatus.Status = QuestStatus.status.Finished;
					}
					break;
				
				case QuestStatus.status.Finished:
					METRIC.SEND("quest|complete|" + m_Quest.UniqueID);
					
					// Pays the bells and XP that Setup computed for the player's current level
					// band.
					m_GameScript.m_SaveData.m_bells += m_QuestBellReward;
					m_GameScript.grantXP(m_QuestExpReward);
					
					Debug.LogWarning("Rewarded Quest: " + m_Quest.Name + " (" + m_Quest.UniqueID + ") | NPC: " + m_NPC.UniqueID);
					
					// For these two NPC IDs, the quest is recorded as the last one from that
					// source and its status is reset rather than marked Rewarded. The last-offered
					// field is cleared.
					if(m_NPC.UniqueID == "03aee4dd-47c9-431c-89e7-87c227c296be")
					{
						//Handle santa
						m_GameScript.m_SaveData.LastSantaOfferedQuest = string.Empty;
						Debug.LogWarning("Setting Last Santa Quest: " + m_Quest.UniqueID);
						m_GameScript.m_SaveData.LastSantaQuest = m_Quest.UniqueID;
						m_GameScript.GetQuestStatusReference(m_Quest.UniqueID).ResetQuest();
					}
					else if(m_NPC.UniqueID == "f29c20b8-9817-4824-aa59-98eb6496230c")
					{
						//Handle the list
						m_GameScript.m_SaveData.LastListOfferedQuest = string.Empty;
						Debug.LogWarning("Setting Last List Quest: " + m_Quest.UniqueID);
						m_GameScript.m_SaveData.LastListQuest = m_Quest.UniqueID;
						m_GameScript.GetQuestStatusReference(m_Quest.UniqueID).ResetQuest();
					}
					else
					{
						m_CurrentStatus.Status = QuestStatus.status.Rewarded;
					}
					
					Vector3 DisplayPosition = m_NPCScript.transform.position;
					m_VillageScript.createFloatIcon(true, null, DisplayPosition, m_VillageScript.menuRt.iconBell, 1.0f, "+ " + m_QuestBellReward.ToString(), 0.0f, 5.0f);
					m_VillageScript.createFloatIcon(true, null, DisplayPosition, null, 1.0f, "XP + " + m_QuestExpReward.ToString(), 0.75f, 5.0f);
					m_VillageScript.Start_Flashing(true, true);
					
					// Stores the local time as a string in the status.
					m_CurrentStatus.LastCompletionTime = System.DateTime.Now.ToString();
					
					m_GameScript.PlaySound(m_VillageScript.sfx_QuestRewarded, m_VillageScript.listener.transform.position, 1.0f, 1.0f, false, m_VillageScript.listener, 1);
					
					break;
				}
				
				CloseMenu();
			}
		}
	}
	
	void CloseMenu()
	{
		// Clears the deferred close flag. CloseMenu can then run from a button and from the flag
		// without repeating on a later frame before the object is destroyed.
		CloseMenuNow = false;
		// delayTouch on GameScript is called before the village returns to playing.
		m_GameScript.delayTouch();
		m_GameScript.PlaySound(m_GameScript.sfx_menuMove, m_VillageScript.listener.transform.position, 1.0f, 1.0f, false, m_VillageScript.listener, 1);
		m_VillageScript.changeVillageState(VillageScript.villageStates.playing);
		Destroy(gameObject);
	}
}

/*
 * Runs a touch-driven carousel menu that shows one of three item lists: village buildings in three
 * tabs, a star shop bought through in-app billing, or a minigame difficulty picker. Update turns
 * finger drags into an angular velocity, lets it coast and snap to the nearest item, and flags a
 * tap when a touch is released without dragging. OnGUI draws the controls, places the visible
 * items by angle into four depth buckets drawn back to front, and hit-tests that tap. A tap on the
 * centred item goes to SelectedItem, and star purchases go on through PopupResult and
 * OnStoreKitPurchase. While ActivePopup is set, input is blocked and Update only counts down the
 * purchase timeout.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StoreMenu : MonoBehaviour
{
	/// <summary>
	/// OnGUI picks one of these two layouts on every call: the small one when the screen is 480
	/// pixels high or less, otherwise the large one.
	/// </summary>
	public GameObject m_GUIPositionsPrefab_large;
	public GameObject m_GUIPositionsPrefab_small;
	
	// Private
	private GameObject m_GUIPositionsPrefab;
	
	public GUISkin m_GUISkin;
	
	public GameScript Game;
	public VillageScript m_VillageScript;

	/// <summary>
	/// OnGUI casts these members to int to look up entries in GameUtil.m_AllPositions, so a
	/// member's position in this list is its lookup index.
	/// </summary>
	private enum Controls
	{
		Background,
		MainMenu,
		TitleButton,
		Ribbon,
		TabHouse,
		DescriptionImage,
		DescriptionText,
		DescriptionBuildTime,
		StarStore,
		BellStore,
		BackButtonBKGRND,
		BackButton,
		StoreItemBKIcon,
		StoreItemBKGRND,
		StoreItem,
		StoreItemCost,
		StoreItemText,
		TabTree,
		TabStar,
		LevelRequired,
		TapjoyButton,
	}
	
	/// <summary>
	/// The position in this array is the tab index that ChangeTab takes: 0 shows buildings, 1
	/// decorations and 2 premium items, which are priced in stars instead of bells.
	/// </summary>
	private Controls[] m_TabControls = new Controls[]{
		Controls.TabHouse,
		Controls.TabTree,
		Controls.TabStar
	};
	
	/// <summary>
	/// Scales the per-frame pixel delta of a drag into m_MoveAmt.
	/// </summary>
	public float m_MoveScale = 0.1f;
	/// <summary>
	/// Speed lost per second while the carousel coasts above the snap threshold.
	/// </summary>
	public float m_Deceleration = 3;
	/// <summary>
	/// Angular spacing between items in degrees, used for the scroll clamp, snapping and working
	/// out the selected index.
	/// </summary>
	public float m_ItemDeltaAng = 36f;
	/// <summary>
	/// Items whose angle differs from the view angle by more than this many degrees are not drawn.
	/// </summary>
	public float m_DisplayAreaAngle = 80;
	/// <summary>
	/// Used both as the distance beyond which snapping accelerates gradually and as the gain of the
	/// extra snap acceleration.
	/// </summary>
	public float m_AutoCorrectAcceleration = 50;
	public float m_AutoCorrectMaxSpeed = 80;
	/// <summary>
	/// Below this speed the carousel stops coasting and starts snapping to the nearest item.
	/// </summary>
	public float m_AutCorrectThreshold = 25;
	public float m_ItemWidth = 340;
	
	/// <summary>
	/// Current view angle in degrees; item i is centred when this equals i times m_ItemDeltaAng.
	/// </summary>
	public float m_ScreenAng;
	/// <summary>
	/// Angular velocity in degrees per second, added to m_ScreenAng scaled by frame time.
	/// </summary>
	public float m_MoveAmt;
	
	/// <summary>
	/// Touch x from the previous drag frame, used to work out the per-frame drag delta.
	/// </summary>
	public float m_LastPosX;
	
	public Color m_SelectedFrameColor;
	
	public bool m_PlayerDragging;
	
	/// <summary>
	/// Index of the item nearest the view angle, recomputed in Update; OnGUI sets it to -1 when it
	/// points past the current list.
	/// </summary>
	public int m_SelectedItemIdx;
	/// <summary>
	/// Saved when the star shop opens and restored by GoBackToItems.
	/// </summary>
	public int m_OldSelectedItem;
	
	
	/// <summary>
	/// Touch area for dragging; Start sets its width to the screen width and scales x, y and height
	/// from 1024x768 layout coordinates.
	/// </summary>
	public Rect m_DragStartRect;
	
	/// <summary>
	/// Set on the frame a touch is released without dragging, and consumed by OnGUI's hit test.
	/// </summary>
	public bool m_TappedButton;
	
	/// <summary>
	/// Angle in degrees that the snap logic steers to while m_Seeking is true, set when a
	/// non-centred item is tapped.
	/// </summary>
	private float m_SeekMoveTarget;
	private bool m_Seeking;
	
	/// <summary>
	/// Depth buckets filled from m_ItemsList on every OnGUI call, from nearest (m_Stack0) to
	/// farthest (m_Stack3).
	/// </summary>
	private List<StoreItem> m_Stack0 = new List<StoreItem>();
	private List<StoreItem> m_Stack1 = new List<StoreItem>();
	private List<StoreItem> m_Stack2 = new List<StoreItem>();
	private List<StoreItem> m_Stack3 = new List<StoreItem>();
	
	private bool m_PlayerTouchingDragArea;
	
	public Texture2D m_TestIcon;
	
	private int m_SelectedTab = 0;
	
	/// <summary>
	/// When set, every item with a different Name is drawn greyed out and cannot be bought.
	/// </summary>
	private string TutorialOnlyBuilding = null;

	private List<StoreItem> m_ItemsList;
	
	public Storetype m_StoreType = Storetype.Items;
	
	private List<StoreItem> m_DifficultyItems;
	public Texture2D[] DifficultyIcons;
	
	private MinigameDifficulty m_Gamedifficulty;
	
	public AudioClip m_ClickSound;
	
	public enum Storetype
	{
		Items, StarShop, Difficulty
	}
	
	enum ActivePopupType
	{
		PurchaseAsk,
		PurchaseConfirmed,
		PurchaseAcknowledged,
		DoingMicroTrans,
		ComingSoon,
	}
	
	/// <summary>
	/// Null means no popup is open; any value blocks scrolling and buttons until PopupResult clears
	/// it.
	/// </summary>
	ActivePopupType? ActivePopup;
	
	public GameObject[] TutorialControls;
	
	/// <summary>
	/// Read once in Start; when true, the menu opens directly on the star shop.
	/// </summary>
	public bool OpenStarShopNow = false;
	
	/// <summary>
	/// Seconds left to wait for a billing reply; zero means no purchase is pending.
	/// </summary>
	public float TransactionTimeOut = 0;
	
	/// <summary>
	/// The touch x when the drag began; movement counts only once the finger is more than 6 pixels
	/// from it.
	/// </summary>
	private float StartPosX;
	private bool StartedMoving = false;

	/// <summary>
	/// Display strings filled once by Setup in Start; NoAvailableElves is assigned directly without
	/// a lookup.
	/// </summary>
	public struct LocalizedStrings 
	{
		public string Shop;
		public string StarShop;
		public string LevelRequired;
		public string TapjoyShop;
	    public string AlreadyOwned;
	    public string NotEnoughElves;
		public string NoAvailableElves;
	    public string NotEnoughBells;
	    public string NotEnoughStars;

	    public void Setup() 
		{
			Shop = L("Store_Shop");
			StarShop = L("Store_StarShop");
			LevelRequired = L("Store_LevelRequired");
			AlreadyOwned = L("Store_AlreadyOwned");
			NotEnoughElves = L("Store_NotEnoughElves");
			NotEnoughBells = L("Store_NotEnoughBells");
			NotEnoughStars = L("Store_NotEnoughStars");
			TapjoyShop = L ("Get Stars for Free!");
			NoAvailableElves = "No Available Elves";
	    }
	}
	private LocalizedStrings Text;

	/// <summary>
	/// Finds the game and village objects, sizes the drag area, and picks the list: with no village
	/// object the menu is in difficulty mode, and m_ItemsList stays empty until Setup supplies it.
	/// </summary>
	void Start()
	{
		useGUILayout = false;
		// Removes the suffix Unity adds to the names of instantiated copies.
		name = name.Replace ("(Clone)", string.Empty);
		Game = (GameScript)FindObjectOfType(typeof(GameScript));
		m_VillageScript = (VillageScript)FindObjectOfType(typeof(VillageScript));
	

		// The width is set before scaling because it is already in screen pixels; only x, y and
		// height are scaled from the 1024x768 layout.
		m_DragStartRect.width = Screen.width;
		
		if(m_VillageScript)
		{
			m_ItemsList = m_VillageScript.m_StoreItems_Buildings;
		}
		else
		{
			m_StoreType = Storetype.Difficulty;
		}
		    
	    Text.Setup();
		
		m_DragStartRect.x *= (float)Screen.width / 1024f;
		m_DragStartRect.y *= (float)Screen.height / 768f;
		m_DragStartRect.height *= (float)Screen.height / 768f;
		
		TutorialDialog.Close();
		
		// Only the first started quest in this chain applies: it opens its tutorial, limits buying
		// to one building and may preset the angle, e.g. 2 * 36 = 72 degrees centres item 2.
		if(Game.GetQuestStatus("60b551ef-5c83-4ef1-9240-64251903620b") == QuestStatus.status.Started)
		{
			TutorialDialog.Open(L("TUTORIAL_Purchase_Elf_House"), TutorialControls[0]);
			TutorialOnlyBuilding = "Elf House";
		}
		else if(Game.GetQuestStatus("53e67dc1-767e-414a-b2d8-60eddd0f95a0") == QuestStatus.status.Started)
		{
			TutorialDialog.Open(L("TUTORIAL_Purchase_Toy_Workshop"), TutorialControls[0]);
			TutorialOnlyBuilding = "Toy Workshop";
			
			m_ScreenAng = 2 * m_ItemDeltaAng;
		}
		else if(Game.GetQuestStatus("dafb1fbb-d369-4c56-813e-30a71aa4eaf0") == QuestStatus.status.Started)
		{
			TutorialDialog.Open(L("TUTORIAL_Purchase_Santas_House"), TutorialControls[0]);
			TutorialOnlyBuilding = "Santa's House";
			
			m_ScreenAng = 1 * m_ItemDeltaAng;
		}
		else if(Game.GetQuestStatus("e0af585f-7932-4035-bb52-faf19c05dabb") == QuestStatus.status.Started)
		{
			TutorialDialog.Open(L("TUTORIAL_Purchase_Ice_Castle"), TutorialControls[0]);
			TutorialOnlyBuilding = "Ice Castle";
			
			m_ScreenAng = 3 * m_ItemDeltaAng;
		}
		
		// The last tab and angle are restored only when no tutorial opened, so a tutorial's preset
		// angle is kept.
		if(m_VillageScript)
		{
			m_VillageScript.GridMap_parse();
			
			if(!TutorialDialog.IsOpen())
			{
				ChangeTab(m_VillageScript.m_Store_Last_SelectedTab);
				m_ScreenAng = m_VillageScript.m_Store_Last_Ang;
			}
		}
		
		if(OpenStarShopNow)
		{
			Game.PlaySound(Game.sfx_menuMove);		
			OpenStarShopNow = false;
			OpenStarShop();
		}
	}
	
	/// <summary>
	/// When the options object's type name contains MinigameDifficulty, builds one item per
	/// difficulty, taking the icon at the same index, so DifficultyIcons needs at least as many
	/// entries.
	/// </summary>
	void Setup(object options)
	{
		if(GameUtil.ContainsNoCase(options.GetType().ToString(), "MinigameDifficulty"))
		{
			m_DifficultyItems = new List<StoreItem>();
			m_ScreenAng = 0;
			
			m_Gamedifficulty = options as MinigameDifficulty;
			
			for(int i = 0; i < m_Gamedifficulty.difficulties.Length; i++)
			{
				DifficultyItem difficulty = m_Gamedifficulty.difficulties[i];
				
				StoreItem item = new StoreItem();
				
				item.Name = difficulty.Name;
				item.icon = DifficultyIcons[i];
				item.Desc = item.DisplayDesc = difficulty.Desc;
				
				m_DifficultyItems.Add(item);
			}
			
			m_ItemsList = m_DifficultyItems;
			
			m_SelectedTab = 0;
			
			m_ScreenAng = 0;
			
			// Items 1 and 2 get their unlock levels from layout data, so at least three
			// difficulties are needed; a failed parse leaves 0, which means no level requirement.
			Int32.TryParse(GenericEditor.GetItemProperty("Layout_MinigameRewards", "Medium Difficulty Unlocked at Level"), out m_ItemsList[1].RequiredLevel);
			Int32.TryParse(GenericEditor.GetItemProperty("Layout_MinigameRewards", "Hard Difficulty Unlocked at Level"), out m_ItemsList[2].RequiredLevel);
		}
	}
	
	void Update()
	{
		// While a popup is open, scrolling and tap detection are frozen.
		if(ActivePopup == null)
		{
			// Cleared every frame and set again only on a release frame, so a tap lasts one frame.
			m_TappedButton = false;
			
			m_ScreenAng += m_MoveAmt * Time.deltaTime;
			
			// Allows overscrolling by 40% of one step at each end: with 5 items and 36 degrees,
			// the clamp range is -14.4 to 158.4.
			float overmove = m_ItemDeltaAng*0.4f;
			float nonMoveableAng = m_ItemDeltaAng * (m_ItemsList.Count - 1);
			
			float lastMove = m_ScreenAng;
			
			m_ScreenAng = Mathf.Clamp(m_ScreenAng, -overmove, nonMoveableAng + overmove);
			
			// Hitting either limit cancels the velocity.
			if(m_ScreenAng != lastMove)
			{
				m_MoveAmt = 0;
			}
			
			float moveAmt = Mathf.Abs(m_MoveAmt);
			
			// Snaps when slow or seeking, but never while a finger is down; e.g. at 50 degrees the
			// target is round(50/36)*36 = 36.
			if(((moveAmt < m_AutCorrectThreshold) || m_Seeking) && !m_PlayerTouchingDragArea)
			{
				float targAng = m_Seeking ? m_SeekMoveTarget : Mathf.Round(m_ScreenAng / m_ItemDeltaAng) * m_ItemDeltaAng;
				
				// Within 3 degrees of the target, snapping and seeking end and the carousel stops.
				if(Mathf.Abs(targAng-m_ScreenAng) > 3)
				{
					// Far from the target, speed builds up in proportion to the distance; near it,
					// velocity is set to the remaining distance in degrees per second.
					if(Mathf.Abs(m_ScreenAng-targAng) >= m_AutoCorrectAcceleration)
					{
						m_MoveAmt += (targAng-m_ScreenAng) * 25f * Time.deltaTime;
					}
					else
					{
						m_MoveAmt = targAng-m_ScreenAng;
					}
					
					// Extra pull toward the target while below the speed cap, scaled by screen
					// width relative to 1024.
					if(Mathf.Abs(m_MoveAmt) < m_AutoCorrectMaxSpeed)
					{
						float ratio = (float)Screen.width/1024f;
						
						m_MoveAmt += (targAng-m_ScreenAng) * m_AutoCorrectAcceleration * Time.deltaTime * ratio;
					}
				}
				else
				{
					m_Seeking = false;
					m_MoveAmt = 0;
				}
			}
			else
			{
				// Coasting reduces the speed by m_Deceleration per second and keeps the sign
				// through dir.
				if(moveAmt > 0)
				{
					float dir = m_MoveAmt / moveAmt;
					m_MoveAmt = dir * (moveAmt - m_Deceleration * Time.deltaTime);
				}
			}
			
			int last = m_SelectedItemIdx;
			
			// The clamp keeps the ratio between -0.4 and Count - 0.6, so rounding always gives an
			// index inside the list.
			m_SelectedItemIdx = Mathf.Abs(Mathf.RoundToInt(m_ScreenAng / m_ItemDeltaAng));
			
			if(m_SelectedItemIdx != last)
			{
				Game.PlaySound(Game.sfx_menuTap);
			}
			
			// Flips y the same way as the tap test in OnGUI so the touch can be compared with GUI
			// rectangles.
			Vector3 dragPos = new Vector3(Game.touchDragPos.x, Screen.height-Game.touchDragPos.y, 0);
			
			if(Game.touchDrag)
			{
				if(m_DragStartRect.Contains(dragPos))
				{
					// On the first frame of a touch in the area, any motion and seek stops and the
					// start x is recorded.
					if(!m_PlayerTouchingDragArea)
					{
						m_MoveAmt = 0;
						m_Seeking = false;
						StartedMoving = false;
						StartPosX = Game.touchDragPos.x;
					}
					else
					{
						if(!TutorialDialog.IsOpen())
						{
							// A 6 pixel dead zone keeps a slightly moving tap from counting as a
							// drag.
							if (Mathf.Abs(Game.touchDragPos.x - StartPosX) > 6) 
							{
								StartedMoving = true;
							}
							
							if(StartedMoving)
							{
								// Negated pixel delta: a finger moving 10 pixels right with scale
								// 0.1 gives -1, which moves the view toward lower item indices.
								m_MoveAmt = -(Game.touchDragPos.x - m_LastPosX) * m_MoveScale;
								
								if(Mathf.Abs(m_MoveAmt) > 0)
								{
									m_PlayerDragging = true;
								}
							}
						}
					}
					
					m_PlayerTouchingDragArea = true;
				}
				
				// Updated on every drag frame, even outside the area, so the next delta is taken
				// from this frame.
				m_LastPosX = Game.touchDragPos.x;
			}
			else
			{
				// Releasing counts as a tap only if the touch began inside the drag area and never
				// became a drag.
				if(m_PlayerTouchingDragArea && !m_PlayerDragging)
				{
					m_TappedButton = true;
				}
				
				StartedMoving = false;
				m_PlayerDragging = false;
				m_PlayerTouchingDragArea = false;
			}
		}
		else
		{
			// When the countdown reaches zero, the pending popup is replaced by a timeout error;
			// ActivePopup stays set until that error is dismissed through PopupResult.
			if(TransactionTimeOut > 0)
			{
				TransactionTimeOut = Mathf.Max(TransactionTimeOut - Time.deltaTime, 0);
				
				if(TransactionTimeOut <= 0)
				{
					PopupDialog.Close();
					PopupDialog.Open(L("Purchase_Error_Timeout"), PopupDialog.Types.OK, this);
					
					METRIC.SEND("itunes|timeout");
				}
			}
		}
	}
	
	void OnGUI()
	{
		GUI.skin = m_GUISkin;
		
		GUI.depth = 2;
		
		if(Screen.height <= 480)
		{
			m_GUIPositionsPrefab = m_GUIPositionsPrefab_small;
		}
		else
		{
			m_GUIPositionsPrefab = m_GUIPositionsPrefab_large;
		}
		
		GameUtil.SetControlPrefab(m_GUIPositionsPrefab);
		
		GameUtil.ForceTextSize = 2;
		
		bool disabled = false;
		
		Color defaultColor = Color.white;
		// With a popup open, every control is disabled and greyed; defaultColor is put back after
		// each item is drawn.
		if(ActivePopup != null)
        {
            disabled = true;
			GUI.enabled = false;
			
			defaultColor = new Color(Color.gray.r, Color.gray.g, Color.gray.b, 2 );
			GUI.color = defaultColor;
        }
		
		GameUtil.DrawControl((int)Controls.Background);
		
		if(m_StoreType == Storetype.Items || m_StoreType == Storetype.StarShop) 
		{
			// Saves, makes the village exit and loads level 0; the button does nothing while a
			// tutorial is open.
			if(GameUtil.DrawControl((int)Controls.MainMenu) && !TutorialDialog.IsOpen())
			{
				Game.SaveGameHistory();
				Game.PlaySound(Game.sfx_menuMove);
				m_VillageScript.changeVillageState(VillageScript.villageStates.exiting);
				Game.loadLevel = 0;
				Game.changeState(GameScript.gameStates.loadLevel);
				CloseMenu();
			}
		}
		else
		{
			GameUtil.DrawControl((int)Controls.TitleButton, m_Gamedifficulty.GameName);
		}
		
		GameUtil.DrawControl((int)Controls.Ribbon);
		
		if(m_StoreType == Storetype.Items)
		{
			for(int i = 0; i < m_TabControls.Length; ++i)
			{
				Controls entry = m_TabControls[i];
				
				// The selected tab is drawn with the first alternate image of its layout entry;
				// null keeps the default look.
				if(GameUtil.DrawControl((int)entry, m_SelectedTab == i ? GameUtil.m_AllPositions[(int)entry].images[0] : null))
				{
					if(ActivePopup == null && !TutorialDialog.IsOpen())
					{
						Game.PlaySound(m_VillageScript.gs.sfx_menuTab);
						ChangeTab(i);
					}
				}
			}
		}
		
		// The index can point past a shorter list that was just swapped in before Update
		// recomputes it; -1 then leaves the description empty.
		if(m_SelectedItemIdx >= m_ItemsList.Count)
		{
			m_SelectedItemIdx = -1;
		}
		
		GameUtil.DrawControl((int)Controls.DescriptionImage);
		GameUtil.DrawControl((int)Controls.DescriptionText, m_SelectedItemIdx >= 0 ? m_ItemsList[m_SelectedItemIdx].DisplayDesc : string.Empty);
		
		// In item mode this button opens the star shop; in the star shop it returns to the items.
		Controls storeButton = m_StoreType == Storetype.Items ? Controls.StarStore:Controls.BellStore;
		
		if(m_StoreType == Storetype.Items || m_StoreType == Storetype.StarShop)
		{
			bool storeDisabled = false;
			
			// GUI state changed here is restored after the rewarded-video button.
			if(TutorialDialog.IsOpen() || (m_VillageScript && m_VillageScript.TutorialBlockShop))
			{
				storeDisabled = true;
			}
			
			if(storeDisabled)
			{
				GUI.enabled = false;
				GUI.color = new Color(Color.gray.r, Color.gray.g, Color.gray.b, 2);
			}
			
			if(GameUtil.DrawControl(storeButton, m_StoreType == Storetype.Items ? Text.StarShop:Text.Shop))
			{
				if(ActivePopup == null)
				{
					Game.PlaySound(Game.sfx_menuMove);
					if(m_StoreType == Storetype.Items)
					{
						OpenStarShop();
					}
					else
					{
						GoBackToItems();
					}
				}
			}
			
			// The rewarded-video button appears only once a video is loaded, and it asks for one
			// star as the reward.
			if(AATKitController.i().isRewardedVideoLoaded)
			{
				if(GameUtil.DrawControl(Controls.TapjoyButton, Text.TapjoyShop))
				{
					if(ActivePopup == null)
					{
						Game.PlaySound(Game.sfx_menuMove);
						AATKitController.i().videoAction = AATKitController.Video_Actions.AddOneStar;
						AATKitController.i().showRewardVideo();
					}
				}
			}
			
			GUI.enabled = !disabled;
			GUI.color = defaultColor;
		}
		
		GameUtil.DrawControl((int)Controls.BackButtonBKGRND);
		// The device back key works like the on-screen back button; difficulty mode notifies its
		// callback object before closing.
		if(GameUtil.DrawControl((int)Controls.BackButton) || Game.BackButtonPressed())
		{
			if(ActivePopup == null)
			{
				Game.PlaySound(Game.sfx_menuBack);
				if(m_StoreType == Storetype.Items || m_StoreType == Storetype.StarShop)
				{
					m_VillageScript.changeVillageState(VillageScript.villageStates.playing);
				}
				else if(m_StoreType == Storetype.Difficulty)
				{
					if(!string.IsNullOrEmpty(m_Gamedifficulty.CallbackObjectName))
					{
						GameObject.Find(m_Gamedifficulty.CallbackObjectName).SendMessage("Callback_Store_BackPressed");
					}
				}
				
				CloseMenu();
			}
		}
		
		m_Stack0.Clear();
		m_Stack1.Clear();
		m_Stack2.Clear();
		m_Stack3.Clear();
		
		bool spotTaken = false;
		
		// Converts the view angle from degrees to radians so it can be compared with the item
		// angles below.
		float radians = m_ScreenAng * ((float)Math.PI) * 2 / 360;
		
		for(int i = 0; i < m_ItemsList.Count; ++i)
		{
			StoreItem check = m_ItemsList[i];
			
			// Item angles advance by a fixed step in radians; items outside the display area are
			// skipped and keep their old values.
			float testAngle = 0.62831855f * i;
			
			if(Mathf.Abs(radians-testAngle) > m_DisplayAreaAngle*Mathf.Deg2Rad)
				continue;
			
			check.angle = testAngle;
			
			// The centred item gets x 0 and scalar 1. An item one step away, with width 340, gets
			// x of about ±260 and scalar cos(0.503) ≈ 0.876, which puts it in m_Stack1.
			check.x = -Mathf.Sin(radians - check.angle) * (m_ItemWidth*1.3f);
			check.scalar = Mathf.Cos((radians-testAngle) * 0.8f);
			check.selected = m_SelectedItemIdx == i;
			
			if(check.scalar > 0.95f)
			{
				m_Stack0.Add(check);
			}
			else if(check.scalar > 0.75f)
			{
				m_Stack1.Add(check);
			}
			else if(check.scalar > 0.4f)
			{
				m_Stack2.Add(check);
			}
			else
			{
				m_Stack3.Add(check);
			}
		}
		
		StoreItem tappedItem = null;
		float tappedItemScalar = 0;
		
		// Buckets are drawn farthest first so that nearer, larger items overlap them.
		for(int k = 0; k < 4; ++k)
		{
			List<StoreItem> stack = null;
			
			if(k == 0)
			{
				stack = m_Stack3;
			}
			else if(k == 1)
			{
				stack = m_Stack2;
			}
			else if(k == 2)
			{
				stack = m_Stack1;
			}
			else if(k == 3)
			{
				stack = m_Stack0;
			}
			
			foreach(StoreItem item in stack)
			{
				Vector2 scalar = new Vector2(item.scalar, item.scalar);
				Vector2 offset = new Vector2(item.x, 0);
				
				bool cannotBuy = false;
				
				string notEnoughRequirementText = "";
				
				// Tab 2 is priced in stars and the other tabs in bells; the later checks can only
				// turn cannotBuy on, never off.
				if(m_StoreType == Storetype.Items)
				{
					if(m_SelectedTab != 2)
					{
						cannotBuy = Game.m_SaveData.m_bells < item.BellCost;
						
						if(cannotBuy)
						{
							notEnoughRequirementText = Text.NotEnoughBells;
						}
					}
					else
					{
						cannotBuy = Game.m_SaveData.m_stars < item.StarCost;
						
						if(cannotBuy)
						{
							notEnoughRequirementText = Text.NotEnoughStars;
						}
					}
					
					if(Game.m_SaveData.m_Level < item.RequiredLevel)
					{
						cannotBuy = true;
					}
					
					if(item.ElfHouseLevelTooLow)
					{
						cannotBuy = true;
					}
					
					if(item.AlreadyOwned || item.NotEnoughElves || item.NoAvailableElves)
					{
						cannotBuy = true;
					}
					
					if(!string.IsNullOrEmpty(TutorialOnlyBuilding) && item.Name != TutorialOnlyBuilding)
					{
						cannotBuy = true;
					}
				}
				else if(m_StoreType == Storetype.Difficulty)
				{
					if(Game.m_SaveData.m_Level < item.RequiredLevel)
					{
						cannotBuy = true;
					}
				}
				
				// Unbuyable items are drawn grey until GUI.color is reset after the price or name.
				if(cannotBuy)
				{
					GUI.color = new Color(Color.gray.r, Color.gray.g, Color.gray.b, defaultColor.a);
				}
				
				GameUtil.DrawControl((int)Controls.StoreItemBKGRND, offset, scalar);
				GameUtil.DrawControl((int)Controls.StoreItemBKIcon, string.Empty, item.icon, offset, scalar);
				
				// The hit test runs only on Repaint events, against GameUtil.m_LastRect just after
				// the icon is drawn; the first item containing the touch is recorded, and
				// spotTaken blocks further hits in this call.
				if(!cannotBuy && (m_TappedButton && m_MoveAmt == 0 && !spotTaken))
				{
					if (Event.current.type == EventType.Repaint) 
					{
						Vector3 touchPos = new Vector3(Game.touchDragPos.x, Screen.height - Game.touchDragPos.y, 0);
						if(GameUtil.m_LastRect.Contains(touchPos))
						{
							if(item.scalar > tappedItemScalar)
							{
								tappedItem = item;
								tappedItemScalar = item.scalar;
							}
							
							spotTaken = true;
						}
					}
				}
				
				GameUtil.DrawControl((int)Controls.StoreItem, (string)null, item.selected ? GameUtil.m_AllPositions[(int)Controls.StoreItem].images[0] : null, offset, scalar);
				
				if(m_StoreType == Storetype.Items || m_StoreType == Storetype.StarShop)
				{
					// Bell prices use the layout entry's main image; star prices use its first
					// alternate image.
					bool pricedInBells = m_StoreType == Storetype.Items ? m_SelectedTab != 2 : false;
					string text = pricedInBells ? item.BellCost.ToString() : item.StarCost.ToString();
					Texture2D img = pricedInBells ? GameUtil.m_AllPositions[(int)Controls.StoreItemCost].image : GameUtil.m_AllPositions[(int)Controls.StoreItemCost].images[0];
					
					GameUtil.DrawControl((int)Controls.StoreItemCost, text, img, offset, scalar);
				}
				else if(m_StoreType == Storetype.Difficulty)
				{
					GameUtil.DrawControl((int)Controls.StoreItemText, item.Name, offset, scalar);
				}
				
				GUI.color = defaultColor;
				
				// Shows at most one status label, in this order of priority; a too-low elf house
				// level shows the player's next level as the one required.
				if(Game.m_SaveData.m_Level < item.RequiredLevel)
				{
					GameUtil.DrawControl((int)Controls.LevelRequired, string.Format(Text.LevelRequired, item.RequiredLevel), offset, scalar);
				}
				else if(item.AlreadyOwned)
				{
					GameUtil.DrawControl((int)Controls.LevelRequired, Text.AlreadyOwned, offset, scalar);
				}
				else if(item.NotEnoughElves)
				{
					GameUtil.DrawControl((int)Controls.LevelRequired, Text.NotEnoughElves, offset, scalar);
				}
				else if(item.ElfHouseLevelTooLow)
				{
					GameUtil.DrawControl((int)Controls.LevelRequired, string.Format(Text.LevelRequired, Game.m_SaveData.m_Level + 1), offset, scalar);
				}
				else if(notEnoughRequirementText != string.Empty)
				{
					GameUtil.DrawControl((int)Controls.LevelRequired, notEnoughRequirementText, offset, scalar);
				}
				else if(item.NoAvailableElves)
				{
					GameUtil.DrawControl((int)Controls.LevelRequired, Text.NoAvailableElves, offset, scalar);
				}
			}
		}
		
		// A tap on the centred item buys it; a tap on another item seeks to it, converting its
		// angle back from radians to degrees.
		if(tappedItem != null)
		{
			if(ActivePopup == null)
			{
				m_TappedButton = false; // used up: Update keeps it while a popup is open
				
				if(!m_PlayerDragging)
				{
					 if(tappedItem.selected)
					{
						SelectedItem();
					}
					else if(!TutorialDialog.IsOpen())
					{
						m_Seeking = true;
						m_SeekMoveTarget = tappedItem.angle*360/((float)Math.PI*2f);
					}
				}
			}
		}
		
		// The tutorial dialog is drawn last so it appears on top of the store.
		GUI.enabled = true;

		if(TutorialDialog.Menu)
		{
			TutorialDialog.Menu.OnGUICall();
		}
	}
	
	/// <summary>
	/// Without billing support, a coming-soon popup opens instead; PopupResult clears it.
	/// </summary>
	public void OpenStarShop()
	{
		if(OpenIAB_Store.i().billingSupported)
		{
			METRIC.SEND("store|open");
							
			if(m_VillageScript == null)
			{
				m_VillageScript = (VillageScript)FindObjectOfType(typeof(VillageScript));
			}
			
			// The selection is kept so GoBackToItems can restore it.
			m_OldSelectedItem = m_SelectedItemIdx;
			
			m_ScreenAng = 0;
			m_ItemsList = m_VillageScript.m_StoreItems_StarStore;
			m_StoreType = Storetype.StarShop;
		}
		else
		{
			PopupDialog.Open("Star shop coming soon!", PopupDialog.Types.OK, this);
			ActivePopup = ActivePopupType.ComingSoon;
		}
	}
	
	/// <summary>
	/// Expects m_SelectedItemIdx to be a valid index into m_ItemsList.
	/// </summary>
	void SelectedItem()
	{
		StoreItem item = m_ItemsList[m_SelectedItemIdx];
		
		Game.PlaySound(Game.sfx_menuCheckBox);		
		
		switch(m_StoreType)
		{
		case Storetype.Items:
		{
			 bool isInstant = true;
			
			// The shovel and bell-granting items take effect at once: their cost is charged here
			// and the village returns to play. Other items go on to placement through
			// onMessagePlaceObjectID, without being charged here.
			if(item.Name == "Snowshovel")
			{
				m_VillageScript.GridMap_unlock(1);
				isInstant = false;
				PopupDialog.Open(L("Unlocked_Snowbank"), PopupDialog.Types.OK, m_VillageScript);
			}
			else if(item.BellsGranted > 0)
			{
				Game.m_SaveData.m_bells += item.BellsGranted;
				isInstant = false;
			}
			
			if(isInstant)
			{
				m_VillageScript.onMessagePlaceObjectID(item);
			}
			else
			{
				if(m_SelectedTab != 2)
				{
					Game.m_SaveData.m_bells -= item.BellCost;
					
					METRIC.SEND("store|bells|instant|" + item.ToolID);
				}
				else
				{
					Game.m_SaveData.m_stars -= item.StarCost;
					
					METRIC.SEND("store|stars|instant|" + item.ToolID);
				}
				
				m_VillageScript.changeVillageState(VillageScript.villageStates.playing);
			}
			
			CloseMenu();
			break;
		}
		// Reports the chosen index to the callback object and destroys the menu without CloseMenu,
		// so no tab or angle is saved.
		case Storetype.Difficulty:
		{
			if(!string.IsNullOrEmpty(m_Gamedifficulty.CallbackObjectName))
			{
				GameObject.Find(m_Gamedifficulty.CallbackObjectName).SendMessage("Callback_StoreItemChosen", m_SelectedItemIdx);
			}
			
			Destroy(gameObject);
			break;
		}
		case Storetype.StarShop:
		{
			// Opens a yes/no confirmation; PopupResult acts on the answer.
			PopupDialog.Open(string.Format(L("Purchase_Confirm"), item.Name), PopupDialog.Types.YesNo, this);
			ActivePopup = ActivePopupType.PurchaseAsk;
			break;
		}
		}
	}
	
	/// <summary>
	/// Saves the tab and angle for the next Start; Unity destroys the object only at the end of the
	/// frame, so the rest of the current OnGUI still runs.
	/// </summary>
	void CloseMenu()
	{
		if(m_StoreType == Storetype.StarShop)
		{
			METRIC.SEND("store|close");
		}
		
		if(m_VillageScript)
		{
			m_VillageScript.m_Store_Last_SelectedTab = m_SelectedTab;
			m_VillageScript.m_Store_Last_Ang = m_ScreenAng;
		}
		
		Destroy(gameObject);
		TutorialDialog.Close();
	}
	
	/// <summary>
	/// ChangeTab reloads the tab's list, refreshes its flags and resets the angle to 0 before the
	/// saved index is restored.
	/// </summary>
	void GoBackToItems()
	{
		m_SelectedItemIdx = m_OldSelectedItem;
		ChangeTab(m_SelectedTab);
		m_StoreType = Storetype.Items;
		m_TappedButton = false;
		Game.delayTouch();
	}
	
	/// <summary>
	/// Resets the angle, picks the tab's list (any tab other than 1 or 2 gets buildings) and
	/// recomputes each item's purchase flags.
	/// </summary>
	void ChangeTab(int tab)
	{
		m_SelectedTab = tab;
		m_ScreenAng = 0;
		m_ItemsList = m_VillageScript.m_StoreItems_Buildings;
		
		
		
		
		switch(m_SelectedTab)
		{
		case 1: m_ItemsList = m_VillageScript.m_StoreItems_Decorations; break;
		case 2: m_ItemsList = m_VillageScript.m_StoreItems_Premium; break;
		}
		
		foreach(StoreItem item in m_ItemsList)
		{
			item.AlreadyOwned = false;
			

			// Only AlreadyOwned is reset for every item; the other flags change only for items
			// matching their checks, so other items keep their earlier values.
			if(item.IsUnique)
			{
				item.AlreadyOwned = Game.DoesPlayerOwnBuilding(item.ToolID);
			}
			
			if(item.Name == "Snowshovel")
			{
				// The shovel counts as owned when the bit with value 2 is set in the unlock mask.
				item.AlreadyOwned = ( Game.m_SaveData.m_unlock & 2 ) != 0;
			}
			
			if(item.ToolID == "6d51ca52-f57c-43cf-8011-39001aeebdcc")
			{
				// Blocked once the owned count reaches the elf number, e.g. 3 elves with 3 owned.
				item.NotEnoughElves = Game.m_SaveData.m_elfNumber <= Game.GetAmtOwnedBuilding(item.ToolID);
			}

			if(item.ToolID == "4adfee56-8886-462a-b914-9432ee3da3f3" || 
			   item.ToolID == "9d1e4340-fca4-4503-9484-772d1ba63741" ||
			   item.ToolID == "ae85f08d-3f80-470d-afb6-995713658c56")
			{
				// check to see if the elves can build this...
				int elvesBuilding = Game.GetAmtOwnedBuilding("4adfee56-8886-462a-b914-9432ee3da3f3") +
					Game.GetAmtOwnedBuilding("9d1e4340-fca4-4503-9484-772d1ba63741") +
					Game.GetAmtOwnedBuilding("ae85f08d-3f80-470d-afb6-995713658c56");
						
				// The three buildings share a cap of level + 2: at level 3 the cap is 5, so owning
				// 4 allows one more, while owning 5 blocks the next.
				if (elvesBuilding + 1 > (Game.m_SaveData.m_Level + 2))
				{
					item.ElfHouseLevelTooLow = true;
				}
				else
				{
					item.ElfHouseLevelTooLow = false;
				}
			}
			
			// Items taking more than 10 seconds to build need at least one free elf.
			if((int)item.BuildTime.TotalSeconds > 10)
			{
				if(m_VillageScript.elfNumFree <= 0)
				{
					item.NoAvailableElves = true;
				}
				else
				{
					item.NoAvailableElves = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Handles the answer to whichever popup is active. Every path except a started purchase
	/// reaches the end, which clears ActivePopup.
	/// </summary>
	void PopupResult(PopupDialog.Result result)
	{
		try
		{
			if(ActivePopup == ActivePopupType.PurchaseAsk)
			{
				StoreItem item = m_ItemsList[m_SelectedItemIdx];
				
				if(result == PopupDialog.Result.Yes)
				{
					SubCategory tool = GenericEditor.GetSingleItem("Group_Items:Display Name:" + item.Name);
					
					if(tool)
					{
						// On a device, starts the billing purchase with dashes in the ID replaced
						// by underscores, a 25 second timeout and a pending state; in the editor,
						// reports success directly.
						if(!Application.isEditor)
						{
							string uniqueid = tool.UniqueID.Replace("-", "_");

							Debug.LogWarning( "Calling IABAndroid.purchaseProduct( " + uniqueid + " );" );
							OpenIAB_Store.i().store = this;
							OpenIAB_Store.i().purchaseProduct( uniqueid, string.Empty );
							Debug.LogWarning( "Back from IABAndroid.purchaseProduct Call" );
							
							TransactionTimeOut = 25;
							
							METRIC.SEND("itunes|begin|" + uniqueid);
							ActivePopup = ActivePopupType.DoingMicroTrans;
						}
						else
						{
							OnStoreKitPurchase(new object[]{tool.UniqueID, (int)0});
						}
						
						// Returning here skips the clearing at the end, so the pending or
						// acknowledged popup state stays set.
						return;
					}
				}
				
			}
			else if(ActivePopup == ActivePopupType.ComingSoon)
			{
				ActivePopup = null;
			}

		}
		catch(Exception e) // Just making sure we don't get stuck
		{
			// Any exception still ends with ActivePopup cleared and the timeout cancelled.
			Debug.LogWarning(e);
			
			TransactionTimeOut = 0;
		}
		
		ActivePopup = null;
	}
	
	/// <summary>
	/// param holds the product ID or receipt text and an int status, where 0 is success and 1 is a
	/// user cancel.
	/// </summary>
	public void OnStoreKitPurchase( object[] param )
	{
		string receipt = param[0] as string;
		int status = (int)param[1];
		TransactionTimeOut = 0;
		
		Debug.Log("-----------------------------------------OnStoreKitPurchase() message received");
		
		if(status == 0)
		{
			Debug.Log("OnStoreKitPurchase() SUCCESS message received");
			
			// Relies on the selection not having changed while the purchase was pending.
			StoreItem item = m_ItemsList[m_SelectedItemIdx];
			
			int starsGiven;
			
			// Underscores are turned back into dashes to find the item; a failed lookup or parse
			// adds 0 stars.
			Int32.TryParse(GenericEditor.GetItemProperty("Group_Items:UniqueID:" + receipt.Replace("_", "-"), "Stars Given"), out starsGiven);
			
			ActivePopup = ActivePopupType.PurchaseAcknowledged;
			PopupDialog.Open(string.Format(L("Purchase_Acknowledge"), item.Name), PopupDialog.Types.OK, this);
			
			METRIC.SEND("googlemarket|complete|" + receipt);
			
			Game.m_SaveData.m_stars += starsGiven;
			print ("4 addStarsPurchased");
			Game.addStarsPurchased(starsGiven);
			Game.PlaySound(Game.sfx_menuPurchase);
		}
		else
		{
			Debug.Log("OnStoreKitPurchase() ERROR message received");
			METRIC.SEND("googlemarket|error|" + receipt);
			
			string response = (receipt != null) ? receipt : string.Empty;
			
			// Both outcomes leave the acknowledged state set, so dismissing the popup runs
			// PopupResult and clears it.
			ActivePopup = ActivePopupType.PurchaseAcknowledged;
			PopupDialog.Close();
			if(status == 1){ //if received user cancelled
				PopupDialog.Open(response, PopupDialog.Types.OK, this);
			}else{
				PopupDialog.Open(string.Format(L("Purchase_Failed") + "\n\n"+response), PopupDialog.Types.OK, this);
			}
			Game.PlaySound(Game.sfx_menuCancel);
		}
		
		// Saves in both the success and failure cases; this needs a village object.
		m_VillageScript.GridMap_save(false);
	}
	
	private void OnApplicationPause(bool didPause)
	{
		
	}
	
	private static string L(string identifier)
	{
		return GameUtil.GetString(identifier);
	}
}

/*
 * Shows one tutorial dialog from a prefab and draws its laid-out controls through GameUtil. Open
 * instantiates the prefab and keeps the instance in the static Menu, and Close destroys it and
 * clears Menu. OnGUICall is not a Unity message, so the dialog draws only when other code calls
 * it.
 */
using UnityEngine;


public class TutorialDialog : MonoBehaviour
{
	
	private void Awake()
	{
		useGUILayout = false;
		GameScript = FindObjectOfType( typeof( GameScript ) ) as GameScript;
		Village = FindObjectOfType( typeof( VillageScript ) ) as VillageScript;
	}
	
	public GUIPositions GUIControls;
	public GUISkin GUISkin;
	VillageScript Village;
	GameScript GameScript;
	bool m_HideRewardsDisplay = false;
	
	
	// ---------------
	// MENU
	string Text;
	Types Type;
	
	public enum Types
	{
		Arrow,
		YesNo
	}
	
	
	Vector2 Pos;
	public static TutorialDialog Menu;

	public enum Result
	{
		Yes,
		No
	}

	enum Controls
	{
		Background,
		QuestText,
		YesButton,
		BackButton,
		OKButton
	}
	
	#region UE3MenuHack
	void Start( )
	{
		useGUILayout = false;
	}
	#endregion UE3MenuHack
	
	public static void Open( string text, GameObject guiControl )
	{		
		// The text and layout are set after Instantiate, so the new instance's Awake runs before
		// either of them exists.
		Menu = ( Instantiate( ( FindObjectOfType( typeof( GameScript ) ) as GameScript ).TutorialPrefab ) as GameObject ).GetComponent<TutorialDialog>();
		Menu.Text = text;
		Menu.GUIControls = guiControl.GetComponent<GUIPositions>();
	}
	
	public static bool IsOpen( )
	{
		// This uses Unity's overloaded comparison, so a destroyed dialog also counts as closed.
		return Menu != null;
	}
	
	public static void Close()
	{
		if ( Menu )
		{
			Destroy( Menu.gameObject );
			Menu = null;
		}
	}

	public void OnGUICall()
	{
		GUI.skin = GUISkin;
		// This sets GameUtil's shared layout state, which DrawControl reads by index until other
		// GUI code replaces it.
		GameUtil.m_CurrentPositionsPrefabComponent = GUIControls;
		GameUtil.m_AllPositions = GameUtil.m_CurrentPositionsPrefabComponent.m_Positions;
		GameUtil.ForceTextSize = 0;
		for ( int pos = 0; pos < GameUtil.m_AllPositions.Length; pos++ )
		{
			// Layout indices follow the Controls order, so QuestText is index 1 and YesButton is
			// index 2.
			if( pos == (int)Controls.QuestText )
			{
				GameUtil.DrawControl( pos,Text );
			}
			else
			{
				Matrix4x4 oldMatrix = GUI.matrix;
				if( Village.TutorialInvert2DArrow && pos == (int)Controls.YesButton )
				{
					// Mirrors horizontally around the control's centre; GUI.matrix is restored
					// after it, so only YesButton is mirrored.
					GUIUtility.ScaleAroundPivot( new Vector2( -1, 1 ), new Vector2( GameUtil.m_AllPositions[ pos ].x + GameUtil.m_AllPositions[ pos ].width * 0.5f, GameUtil.m_AllPositions[ pos ].y + GameUtil.m_AllPositions[ pos ].height * 0.5f ) );
				}
				GameUtil.DrawControl( pos );
				GUI.matrix = oldMatrix;
			}
		}
	}
	
	void CloseMenu()
	{
		GameScript.PlaySound( GameScript.sfx_menuMove, Village.listener.transform.position, 1, 1, false, Village.listener, 1 );
		Destroy( gameObject );
	}

}

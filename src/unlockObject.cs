/*
 * Destroys its object at start when the saved unlock bitmask, read from GameScript on the
 * manager-tagged object, has the bit for unlockLevel set.
 */
using UnityEngine;

public class unlockObject : MonoBehaviour {
	
	GameObject manager;
	[HideInInspector]
	public GameScript gs;
	public int unlockLevel = 1;

	// Use this for initialization
	void Start () {
		manager = GameObject.FindGameObjectWithTag("manager");
		if( manager != null )
		{
			gs = manager.GetComponent(typeof( GameScript )) as GameScript;
			if( gs == null )
			{
				Debug.LogError("ERROR! Couldn't find GameScript on gameManager");
				return;
			}
		}
		else
		{
			Debug.Log("WARNING! Couldn't find game manager");
			return;
		}

		OnUnlock( gs.m_SaveData.m_unlock );
	}
	
	public void OnUnlock( int unlockBits ) {

		// For example, an unlockLevel of 3 gives a levelBit of 8, so the object is destroyed when
		// bit 3 of unlockBits is set.
		int levelBit = 1 << unlockLevel;
		if( ( unlockBits & levelBit ) == levelBit )
		{
			Destroy( gameObject );
		}
	}
}

/*
 * Shows an icon, a text label or both over a world position for a limited time, either rising and
 * fading or bobbing above a followed parent. Setup positions it and sets its content, delay and
 * lifetime. Update waits out the delay, moves the icon and destroys it when its life ends or its
 * parent is gone. OnGUI draws it through GameScript and VillageScript, and only while the village
 * is playing.
 */
using UnityEngine;

public class FloatIcon : MonoBehaviour {
	
	private string text;
	private Texture icon;
	private bool riseFade=true;
	private GameObject parent;
	/// <summary>
	/// Lets Update tell a destroyed parent apart from never having one.
	/// </summary>
	private bool hadParent = false;
	private float scal = 0.25f;
	private float timerDelay = 0;
	private float timerLife = 3;
	private float timerLifeTotal = 3;
	private float riseSpeed = 2;
	private GameScript gs;
	private VillageScript village;
	private Vector3 homePos = Vector3.zero;
	
	// Use this for initialization
	void Start () {
		GameObject gm = GameObject.FindGameObjectWithTag("manager");
		if(gm != null){
			gs = gm.GetComponent(typeof(GameScript)) as GameScript;
			if(gs == null){
				Debug.LogError("ERROR! Couldn't find GameScript in floaticon");	
			}
		}else{
			Debug.Log("WARNING! Couldn't find game manager from floaticon");
		}
		
		
		GameObject vs = GameObject.Find("VillageScript");
		village = vs.GetComponent(typeof(VillageScript)) as VillageScript;
		if(village == null){
			Debug.Log("ERROR, couldnt find VillageScript.cs");
			return;
		}
		
	}
	
	public void Setup(bool floatUp,GameObject par, Vector3 startPos, Texture ico,float scl,string txt,float startDelay, float lifeTime){
		riseFade = floatUp;
		if(par != null){
			parent = par;
			transform.parent = parent.transform;
			hadParent = true;
		}else{
			hadParent = false;	
		}
		icon = ico;
		text = txt;
		scal = scl;
		timerDelay = startDelay;
		// The total is kept so OnGUI can fade by remaining over total life.
		timerLife = timerLifeTotal = lifeTime;
		transform.position = startPos;
		homePos = startPos;
	}
	
	
	// Update is called once per frame
	void Update () {
		if(timerDelay > 0){
			timerDelay -= Time.deltaTime;
			return;
		}
		
		if(parent == null && hadParent){
			Destroy(gameObject);
			return;
		}
		
		// A lifetime of zero or less skips this, so the icon never expires by time.
		if(timerLife > 0){
			timerLife -= Time.deltaTime;
			if(timerLife < 0){
				Destroy(gameObject);
				return;
			}
		}
		
		if(parent != null && !riseFade){
			Vector3 pos = transform.position;
			pos.x = parent.transform.position.x;
			pos.z = parent.transform.position.z;
			transform.position = pos;
			// Keeps the bob below centred on the moving parent.
			homePos.x = pos.x;
			homePos.z = pos.z;
		}
		
		
		if(riseFade){
			transform.Translate(Vector3.up*riseSpeed*Time.deltaTime);	
		}else{
			Vector3 pos = homePos;
			float sc = 1.0f;
			// Bobs between 1.5 and 3.5 units above homePos.
			pos.y += sc*2.5f+sc*Mathf.Sin(Time.timeSinceLevelLoad*4.0f);
			transform.position = pos;	
		}
	}
	
	
	void OnGUI(){
		if(timerDelay > 0){
			return;
		}
		
		if(village.villageState != VillageScript.villageStates.playing){
			return;	
		}
		
		GUI.depth = 10;
		
		if(riseFade){
			// For example, 1.5 of 3 seconds left gives alpha 0.5.
			float alpha = timerLife/timerLifeTotal;
			
			GUI.color = new Color(1.0f,1.0f,1.0f, alpha);
		}
		
		Vector3 hud = Camera.main.WorldToScreenPoint(transform.position);
		// Screen points start at the bottom and GUI at the top, so y is flipped.
		hud.y = Screen.height - hud.y;
		float ws = 0;
		float hs = 0;
		if(icon != null){
			ws = icon.width*scal*gs.butScale;
			hs = icon.height*scal*gs.butScale;
			gs.quickIcon(icon,hud.x,hud.y,scal,true);
		}
		
		if(text != null){
			float xv,yv;
			if(icon != null){
				xv = ws*0.7f;
				yv = -hs*0.25f;
			}else{
				xv = -15.0f*scal*gs.butScale;
				yv = 0;	
			}
			GUI.Label(new Rect(hud.x+xv,hud.y+yv,120,35), text, village.textStyle);
		}
		
		// Resets the colour so the fade doesn't tint later GUI drawing.
		GUI.color = Color.white;
	}
}

/*
 * Moves the bag sideways by following the touch input that GameScript exposes. A tap records the
 * offset between the bag and the touch point, and each drag frame reapplies that offset with x
 * clamped. Objects entering the bag's trigger are passed to the scene's NaughtyOrNiceScene to be
 * destroyed.
 */
using UnityEngine;

public class BagController : MonoBehaviour
{
	private Vector3 velocity = Vector3.zero;
	public Vector3 offset = Vector3.zero;
	public Vector3 prevPos = Vector3.zero;
	
	private Vector3 screenSpace;
	
	private GameObject manager;
	private GameScript gs;
	
	
	void Start ()
	{
		manager = GameObject.FindGameObjectWithTag("manager");
		gs = manager.GetComponent (typeof(GameScript)) as GameScript;
		// The bag starts centred on x and keeps its scene y and z.
		transform.position = new Vector3 (0f, transform.position.y, transform.position.z);
	}
	
	
	void Update ()
	{
		// Every later line reads gs, so it is looked up again here if Start did not set it.
		if (gs == null) {
			manager = GameObject.FindGameObjectWithTag ("manager");
			gs = manager.GetComponent (typeof(GameScript)) as GameScript;
		}
		
		// The tap is handled before the drag, so a frame that has both moves the bag with the
		// offset it just recorded.
		if (gs.touchTap) {
			IOSOnMouseDown ();
		}
		if (gs.touchDrag) {
			IOSOnMouseDrag ();
		}
	}
	
	
	private void IOSOnMouseUp ()
	{
	}
	
    private void IOSOnMouseDown ()
	{
		screenSpace = Camera.main.WorldToScreenPoint (transform.position);
		
		// Keeping this offset stops the bag from jumping its centre under the finger on the first
		// drag.
		offset = transform.position - Camera.main.ScreenToWorldPoint (new Vector3 (gs.touchTapPos.x, transform.position.y, screenSpace.z));
	}
	
    private void IOSOnMouseDrag ()
	{
		Vector3 curScreenPoint = new Vector3 (gs.touchDragPos.x, transform.position.y, screenSpace.z);
		
		Vector3 curPosition = Camera.main.ScreenToWorldPoint (curScreenPoint);
		
		// prevPos keeps the position from before this move.
		prevPos = transform.position;
		// For example, a touch mapping to x 15 with offset.x -1 gives 14, which is clamped to 12.
		float x = Mathf.Clamp (curPosition.x + offset.x, -12f, 12f);
		float y = curPosition.y + offset.y;
		float z = curPosition.z + offset.z;
		transform.position = new Vector3 (x, y, z);
	}
	
	void OnTriggerEnter (Collider other)
	{
		var go = GameObject.Find ("SceneNaughtyOrNice");
		var naughtyOrNiceScene = go.GetComponent<NaughtyOrNiceScene>();
		naughtyOrNiceScene.DestroyItem(other.gameObject);
	}
	
	void OnCollisionEnter (Collision collision)
	{
		Debug.Log ("OnCollisionEnter");
	}
	
	void FixedUpdate ()
	{
	}
}

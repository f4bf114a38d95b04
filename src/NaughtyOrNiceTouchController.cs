/*
 * Turns mouse, wheel and key input into touch-style gesture flags and amounts that other code
 * reads each frame. Update resets every flag and amount, then sets tap, drag, scale and rotate
 * from the current input. Later checks override earlier ones: zoom cancels drag, and rotate
 * cancels both. checkTouch separately reports a click inside a screen rectangle.
 */
using UnityEngine;

public class NaughtyOrNiceTouchController : MonoBehaviour
{
	public float TWEAKS_END_HERE_TWEAKS_END_HERE;

	public bool showDebug = true;

	[HideInInspector]
	public bool touchTap;

	[HideInInspector]
	public bool touchDrag;

	[HideInInspector]
	public bool touchScale;

	[HideInInspector]
	public bool touchRot;

	[HideInInspector]
	public int touchTapFingerID;

	[HideInInspector]
	public float touchScaled;

	[HideInInspector]
	public float dragLeftRight;

	[HideInInspector]
	public float dragUpDown;

	[HideInInspector]
	public float dragRotate;

	[HideInInspector]
	public int dragFingerID;

	[HideInInspector]
	public float timerTouchDelay;

	public float tweak_touch_dragSpeed = 0.01f;

	public float tweak_touch_zoomSpeed = 0.1f;

	public float tweak_touch_rotSpeed = 1f;

	public float tweak_mouse_dragSpeed = 0.1f;

	public float tweak_mouse_zoomSpeed = 0.1f;

	public float tweak_mouse_wheel_speed = 0.5f;

	public float tweak_mouse_rotSpeed = 0.01f;

	private Vector3 mouseMove;

	private float dragSpeed = 1f;

	[HideInInspector]
	public Vector3 touchTapPos = Vector3.zero;

	[HideInInspector]
	public Vector3 touchDragPos = Vector3.zero;

	private void Awake()
	{
	}

	private void Start()
	{
		// Scales with screen width: a screen 960 pixels wide gives 960 / 480 × 0.01 = 0.02.
		this.dragSpeed = (float)Screen.width / 480f;
		this.dragSpeed *= 0.01f;
		this.touchTap = false;
		this.mouseMove = Vector3.zero;
	}

	private void Update()
	{
		this.updateTouch();
	}

	private void updateTouch()
	{
		// These are reset every frame, so a flag is true only in the frame its input happens;
		// touchScaled and the positions are not reset and keep their last values.
		this.touchTap = false;
		this.touchDrag = false;
		this.touchScale = false;
		this.touchRot = false;
		this.dragLeftRight = 0f;
		this.dragUpDown = 0f;
		this.dragRotate = 0f;
		if (Input.GetMouseButtonDown(0))
		{
			this.touchTap = true;
			this.touchTapPos = Input.mousePosition;
			this.touchTapPos.z = 0f;
		}
		// While the cursor is locked the axes are not read, so the mouse gives no movement.
		if (Cursor.lockState != CursorLockMode.Locked)
		{
			this.mouseMove.x = Input.GetAxis("Mouse X");
			this.mouseMove.y = Input.GetAxis("Mouse Y");
		}
		else
		{
			this.mouseMove = Vector3.zero;
		}
		if (Input.GetMouseButton(0))
		{
			this.touchDrag = false;
			// Holding the left button sets finger 0, but a drag counts only in frames where the
			// mouse moved; with the default speed, a Mouse X of 2 gives dragLeftRight 2 × 0.1 =
			// 0.2.
			this.dragFingerID = 0;
			if (this.mouseMove.sqrMagnitude != 0f)
			{
				this.touchDrag = true;
				this.touchDragPos = Input.mousePosition;
				this.dragLeftRight = this.mouseMove.x * this.tweak_mouse_dragSpeed;
				this.dragUpDown = this.mouseMove.y * this.tweak_mouse_dragSpeed;
			}
		}
		else
		{
			this.dragFingerID = -1;
		}
		// Holding Z turns vertical mouse movement into zoom instead of drag.
		if (Input.GetKey(KeyCode.Z))
		{
			this.touchScale = true;
			this.touchScaled = this.mouseMove.y * this.tweak_mouse_zoomSpeed;
			this.touchDrag = false;
			this.dragLeftRight = (this.dragUpDown = 0f);
		}
		// The wheel is checked after Z, so when both happen the wheel's amount is kept.
		float axis = Input.GetAxis("Mouse ScrollWheel");
		if (axis != 0f)
		{
			this.touchScale = true;
			this.touchScaled = axis * this.tweak_mouse_wheel_speed;
			this.touchDrag = false;
			this.dragLeftRight = (this.dragUpDown = 0f);
		}
		// Rotate, from R or the right button, is checked last and clears scale and drag, so it
		// wins over both.
		if (Input.GetKey(KeyCode.R) || Input.GetMouseButton(1))
		{
			this.touchRot = true;
			this.dragRotate = this.mouseMove.x * this.tweak_mouse_rotSpeed;
			this.touchScale = false;
			this.touchDrag = false;
			this.dragLeftRight = (this.dragUpDown = 0f);
		}
	}

	/// <summary>
	/// Returns 1 when the left button went down this frame inside the screen rectangle from (x, y)
	/// of size wid × hi, edges included; otherwise returns 0, and always 0 while timerTouchDelay is
	/// positive.
	/// </summary>
	public int checkTouch(float x, float y, float wid, float hi, float extra)
	{
		if (this.timerTouchDelay > 0f)
		{
			return 0;
		}
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 mousePosition = Input.mousePosition;
			if (mousePosition.x >= x && mousePosition.x <= x + wid && mousePosition.y >= y && mousePosition.y <= y + hi)
			{
				return 1;
			}
		}
		return 0;
	}
}

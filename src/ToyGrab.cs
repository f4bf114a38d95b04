/*
 * Lets the player drag a physics object with the mouse: clicking freezes it and turns off gravity,
 * dragging moves it under the cursor at its click-time depth from the camera, and releasing
 * restores gravity and the velocity it had before the grab.
 */
using UnityEngine;

public class ToyGrab : MonoBehaviour
{
	private void OnMouseUp()
	{
		base.GetComponent<Rigidbody>().velocity = this.velocity;
		base.GetComponent<Rigidbody>().useGravity = true;
	}

	private void OnMouseDown()
	{
		this.screenSpace = Camera.main.WorldToScreenPoint(base.transform.position);
		// The velocity is saved so OnMouseUp can give it back; the drag itself adds no momentum.
		this.velocity = base.GetComponent<Rigidbody>().velocity;
		base.GetComponent<Rigidbody>().velocity = Vector3.zero;
		base.GetComponent<Rigidbody>().useGravity = false;
	}

	private void OnMouseDrag()
	{
		// Reusing the click-time screen depth keeps the object at a fixed distance in front of the
		// camera while it follows the cursor.
		Vector3 screenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, this.screenSpace.z);
		base.transform.position = Camera.main.ScreenToWorldPoint(screenPoint);
	}

	private Vector3 velocity;

	private Vector3 screenSpace;
}

/*
 * Each frame while parentObj is set, moves this object to the parent's x and z, at fixedY or
 * slightly above the parent's height.
 */
using UnityEngine;

public class BlobShadowCheap : MonoBehaviour {
	public bool useFixedY = false;
	public float fixedY = 0.0f;
	public Transform parentObj;
	public float parentYoffset = 0.03f;
	
	void Start () {
	
	}
	
	void Update () {
		if (parentObj != null){
			Vector3 v3 = parentObj.transform.position;
			if (useFixedY)v3.y = fixedY;
			else v3.y += parentYoffset;
			transform.position = v3;
		}
	}
}

/*
 * Spins its object every frame at rotateBy degrees per second, after optionally turning it first
 * to a random starting angle on each chosen axis.
 */
using UnityEngine;

public class spinMe : MonoBehaviour {
	public Vector3 rotateBy;
	public bool randomXang;
	public bool randomYang;
	public bool randomZang;

	void Start()
	{
		if( randomXang )
		{
			transform.Rotate( new Vector3(Random.value * 360.0f, 0.0f, 0.0f ));
		}
		if( randomYang )
		{
			transform.Rotate( new Vector3( 0.0f, Random.value * 360.0f, 0.0f  ));
		}
		if( randomZang )
		{
			transform.Rotate( new Vector3( 0.0f, 0.0f, Random.value * 360.0f ));
		}
	}
	
	// Update is called once per frame
	void Update () {

		// Scaling by frame time makes rotateBy a per-second rate, so speed does not depend on
		// frame rate.
		Vector3 actualRotate = rotateBy * Time.deltaTime;
		transform.Rotate( actualRotate );
	}
}

/*
 * On Awake, creates the GameManager resource if no GameScript exists.
 */
using UnityEngine;

public class MiniGameHelper : MonoBehaviour
{

	void Awake ()
	{
		if(FindObjectOfType<GameScript>() == null)
		{
			Instantiate(Resources.Load("GameManager"));
		}
	}
}

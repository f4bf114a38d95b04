using UnityEngine;


public class startanim : MonoBehaviour {

	Animation anim;

	/*If addRandomTime then this script will add a random amount of time
	  to the animation (between 0 and the length of the animation clip.  
	  Otherwise it will just add the specified amount of time timeToAdd*/

	public bool addRandomTime = false;
	public float timeToAdd = 0;



	// Use this for initialization
	void Start () {

		// Looks on this object first, then its children, so the component may sit on a child
		// model.
		anim = GetComponent(typeof(Animation)) as Animation;
		if(anim == null){
			anim = GetComponentInChildren(typeof(Animation)) as Animation;
		}
		
		if(anim == null){
			Debug.Log("WARNING, no anim component found on this character :"+transform.name);
			return;
		}
		
		
		float time = anim.GetComponent<Animation>() [anim.clip.name].length;
		if(addRandomTime){
			// Random start spreads characters sharing the same clip so they do not move in step.
			anim.GetComponent<Animation>() [anim.clip.name].time = Random.Range(0,time);
		}else{
			anim.GetComponent<Animation>() [anim.clip.name].time += timeToAdd;
		}
	}

}

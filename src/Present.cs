/*
 * A pickup: when a Player-tagged collider enters, it sends CollectedItem to the game logic,
 * detaches its first child's particles so they stop emitting and self-destruct, then destroys
 * itself.
 */
using UnityEngine;

public class Present : MonoBehaviour {

  // Use this for initialization
  void Start () {
    
  }
  
  void OnTriggerEnter (Collider other)
  {
    if (other.tag != "Player")
      return;
      
    RFS_GameLogic Logic = FindObjectOfType(typeof(RFS_GameLogic)) as RFS_GameLogic;
    Logic.SendMessage("CollectedItem");

    transform.GetChild(0).GetComponent<ParticleAnimator>().autodestruct = true;
    transform.GetChild(0).GetComponent<ParticleEmitter>().emit = false;
    transform.GetChild(0).parent = null;
    
    Destroy(gameObject);
  }
}

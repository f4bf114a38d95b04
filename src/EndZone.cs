using UnityEngine;

/// <summary>
/// Used only as a position marker: Player compares its x against this object's x to detect the
/// finish.
/// </summary>
public class EndZone : MonoBehaviour {

  // Use this for initialization
  void Start () {
    
  }
  
  // Update is called once per frame
  void Update () {
    
  }
  
  void OnTriggerEnter (Collider other)
  {
  
  }
}

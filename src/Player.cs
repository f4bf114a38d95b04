/*
 * Drives the flying player with physics. The body stays kinematic until StartMoving. FixedUpdate
 * is skipped while the game logic's start or round-over timers run; otherwise it points the model
 * along the velocity, pushes down while a touch drag, Space or a push-down zone is active, keeps
 * forward speed up and picks a trail. Once the player's x reaches the end zone, HitEndZone freezes
 * the body and calls RoundOver on the game logic. The game logic sets DesiredAnim and
 * CurrentHeight, and Update plays a clip only when DesiredAnim changes.
 */
using UnityEngine;

public class Player : MonoBehaviour 
{
  public float Gravity = 50;
  public float TapDownwardForce = 30;
  public float MinVelocity = 10;
  public Transform Model;
  public float PitchClamp;

  public GameScript Game;
  RFS_GameLogic Logic;
  public string DesiredAnim;
  public string CurrentAnim;
  
  ParticleEmitter[] Trails;
  
  public float CurrentHeight;
  
  public bool ForcePushDown;
  public bool LostControl = false;
  
  void Start () 
  {
    // Physics.gravity is global, so this sets gravity for every rigidbody in the scene, not only
    // the player's.
    Physics.gravity = new Vector3(0, -Gravity, 0);
    Game = FindObjectOfType(typeof(GameScript)) as GameScript;
    Logic = FindObjectOfType(typeof(RFS_GameLogic)) as RFS_GameLogic;
    
    GetComponent<Rigidbody>().isKinematic = true;
    
    DesiredAnim = Model.GetComponent<Animation>().clip.name;
    
    Trails = new ParticleEmitter[2];
    Trails[0] = transform.FindChild("Low Trail").GetComponent<ParticleEmitter>();
    Trails[1] = transform.FindChild("High Trail").GetComponent<ParticleEmitter>();
    
    foreach (ParticleEmitter Trail in Trails)
    {
      Trail.emit = false;
    }
  }

  void StartMoving()
  {
    GetComponent<Rigidbody>().isKinematic = false;
  }

  void FixedUpdate ()
  {
    if (GetComponent<Rigidbody>().isKinematic || Logic.m_StartRoundDuration > 0 || Logic.m_RoundOverDelay > 0)
    {
      return;
    }

    // With zero velocity LookRotation has no direction, so the current rotation is kept.
    // DeltaAngle turns an euler x of 350 into -10, so the clamp works on a signed pitch.
    Vector3 Angles = GetComponent<Rigidbody>().velocity != Vector3.zero ? Quaternion.LookRotation(GetComponent<Rigidbody>().velocity.normalized).eulerAngles : transform.rotation.eulerAngles;
    float pitch = Mathf.DeltaAngle(0, Angles.x);
    pitch = Mathf.Clamp(pitch, -PitchClamp, PitchClamp);
    Angles.x = pitch;
    
    Model.transform.rotation = Quaternion.Euler(Angles);
    
    bool SpaceHeld = false;
    if (!LostControl)
      SpaceHeld = Input.GetKey(KeyCode.Space);
    
    if (Game.touchDrag || SpaceHeld || ForcePushDown)
    {
      GetComponent<ConstantForce>().force = new Vector3(GetComponent<ConstantForce>().force.x, -TapDownwardForce, GetComponent<ConstantForce>().force.z);
    }
    else
    {
      GetComponent<ConstantForce>().force = new Vector3(GetComponent<ConstantForce>().force.x, 0, GetComponent<ConstantForce>().force.z);
    }
    
    // Forward speed is forced positive and at least MinVelocity: an x velocity of -4 with
    // MinVelocity 10 becomes 10, and one of 12 stays 12.
    GetComponent<Rigidbody>().velocity = new Vector3(Mathf.Max(Mathf.Abs(GetComponent<Rigidbody>().velocity.x), MinVelocity), GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
    
    int ActiveTrail = 0;
    // Above speed 30 the low trail emits near the ground and the high trail when more than 150
    // units up; below speed 30 neither emits.
    if (GetComponent<Rigidbody>().velocity.magnitude > 30)
    {
      if (CurrentHeight > 150)
      {
        ActiveTrail = 2;
      }
      else
      {
        ActiveTrail = 1;
      }
    }
    
    Trails[0].emit = ActiveTrail == 1;
    Trails[1].emit = ActiveTrail == 2;
    
    // The x gap to the end zone; zero or less means the player has passed it.
    float DeltaX = Vector3.Dot(Logic.LevelEndZone.transform.position, Vector3.right) - Vector3.Dot(transform.position, Vector3.right);
    
    if (DeltaX <= 0)
    {
      HitEndZone();
    }
  }

  void Update () 
  {
    if (DesiredAnim != CurrentAnim)
    {
      CurrentAnim = DesiredAnim;
      Model.GetComponent<Animation>().Play(CurrentAnim);
    }
  }
  
  public void HitEndZone()
  {
    Model.GetComponent<Animation>().Stop();
    
    GetComponent<Rigidbody>().velocity = Vector3.zero;
    GetComponent<Rigidbody>().isKinematic = true;
    GetComponent<ConstantForce>().force = Vector3.zero;
    
    foreach (ParticleEmitter Trail in Trails)
    {
      Trail.emit = false;
    }
    
    Logic.RoundOver();
  }

  void OnTriggerEnter (Collider other) 
  {
    if (other.name == "0PushDownZone")
    {
      // LostControl stays true after the player leaves the zone, since OnTriggerExit clears only
      // ForcePushDown.
      LostControl = true;
      
      ForcePushDown = true;
    }
  }
  
  void OnTriggerExit (Collider other)
  {
    if (other.name == "0PushDownZone")
    {
      ForcePushDown = false;
    }
  }
}

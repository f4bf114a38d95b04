/*
 * Runs one customer's life along a serving table: it walks in along negative x at a speed drawn
 * from the current difficulty table, stops when a mug reaches it, and drinks for a random time.
 * Then it turns around and walks back out along positive x. Respawn sets the table and speed,
 * HE_Food calls Drink on a hit, and the drink timer calling Leave hands over to a five-second
 * leave timer that destroys the object. It shares counters with HE_GameLogic (served, handled,
 * Collected_Food) and reports an error if it reaches the "ReturnArea" trigger unserved.
 */
using UnityEngine;
using System.Linq;

public class HE_Customer : MonoBehaviour
{
	public enum SFElfType
	{
		Small, Big
	}
	
	//---------------------------------//
	//				Core 
	//---------------------------------//
	
	public int m_Health = 50;
	public int m_Team = 0;
	
	
	//---------------------------------//
	//			  Flash Varibles
	//---------------------------------//
	
	public float m_Flash_Duration_Low = 0f;
	public float m_Flash_Duration_Range;
	
	//---------------------------------//
	//			Game Logic
	//---------------------------------//
	
	private HE_GameLogic m_GameLogic;
	
	//---------------------------------//
	//			Life Settings
	//---------------------------------//
	
	public float[] m_DrinkDuration = {1f, 3f};
	
	
	public float	m_DodgeChance;
	public float	m_Speed = 0.8f;
	public float	m_LeaveSpeed = 2f;
	public bool		m_IsAI = false;
	/// <summary>
	/// Blocks further mugs; set both while drinking and after leaving.
	/// </summary>
	public bool		m_IsFull = false;
	public bool 	m_IsBigElf = false;
	
	//---------------------------------//
	//			Visual Settings
	//---------------------------------//
	
	public Vector3 m_PosOfs = new Vector3(0f, 0f, 0f);
	public Vector3 m_RotOfs = Vector3.zero;
	
	public GameObject m_Shadow;
	public GameObject m_ElfModel;
	
	public bool m_ShouldDelete = false;
	
	[HideInInspector]
	public Transform m_ServingTable = null;
	
	public Transform m_ReturnFoodSpawn;
	
	private Vector3 m_ThrowSnowballDir = Vector3.zero;
	
	private Vector3 m_ShadowOffset = new Vector3(0f, 0f, 0f);
	public Transform m_MugModel;
	public Transform m_MugLeavePosition;
	
	float m_LeaveTimer;
	float m_DrinkTimer;
		
	//---------------------------------//
	//			  Functions
	//---------------------------------//
	
	void Awake()
	{
		m_GameLogic = FindObjectOfType(typeof(HE_GameLogic)) as HE_GameLogic;
		
		// Customers created before the game logic is ready remove themselves, and the return skips
		// setup that would touch the missing shadow and animations.
		if(!m_GameLogic.m_Initialzed)
		{
			Destroy(gameObject);
			return;
		}
		
		// The shadow's starting local offset, reapplied every frame in Update.
		m_ShadowOffset = m_Shadow.transform.localPosition;
		
		// Layer 1 lets these reaction clips play over the idle and walk clips on layer 0 without
		// stopping them.
		GetComponent<Animation>()["SF_ElfHit"].layer = 1;
		GetComponent<Animation>()["SF_ElfDodge"].layer = 1;
		GetComponent<Animation>()["SF_ElfFlinch"].layer = 1;
		
		GetComponent<Animation>()["SF_ElfThrow"].layer = 1;
	}
	
	// Use this for initialization
	void Start ()
	{
		transform.rotation = Quaternion.Euler(m_GameLogic.LeftRotation);
		m_MugModel.gameObject.SetActive(false);
	}
	
	public void Respawn(Transform table)
	{
		m_ServingTable = table;
		gameObject.SetActive(true);
		
		m_IsFull = false;		
		
		GetComponent<Animation>().Play("SF_ElfIdle");
		
		// The current difficulty enum value indexes the tables, so the enum order must match the
		// array order.
		HE_DifficultyTable diff = m_GameLogic.m_DifficultyTables[(int)m_GameLogic.m_CurrentDifficulty];
		m_Speed = Random.Range(diff.m_SpeedRange[0], diff.m_SpeedRange[1]);
	}
	
	public void Drink()
	{
		m_GameLogic.Play(m_GameLogic.sfx_CatchSound);
		
		m_IsFull = true;
		m_GameLogic.m_CustomersServed++;
		m_GameLogic.m_CustomersHandled++;
		
		// The float Random.Range is inclusive, so with the default {1, 3} the customer drinks for
		// 1 to 3 seconds before Leave runs.
		m_DrinkTimer = Random.Range(m_DrinkDuration[0], m_DrinkDuration[1]);
		m_MugModel.gameObject.SetActive(true);
	}
	
	public void StopDrink()
	{
		m_DrinkTimer = 0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(m_DrinkTimer > 0f)
		{
			// Clamping at zero keeps IsIdle, which tests for exactly 0, true once drinking ends.
			m_DrinkTimer = Mathf.Max(m_DrinkTimer - Time.deltaTime, 0f);
			
			if(m_DrinkTimer <= 0f)
				Leave();
		}
		
		if(m_LeaveTimer > 0f)
		{
			m_LeaveTimer = Mathf.Max(m_LeaveTimer - Time.deltaTime, 0f);
			
			if(m_LeaveTimer <= 0f)
			{
				Destroy(gameObject);
				return;
			}
		}
		
		// The shadow follows the model's world position, then takes back the saved offset on x and
		// z. It keeps the saved y, so it stays on the floor whatever height the model reaches.
		m_Shadow.transform.position = m_ElfModel.transform.position;
		
		m_Shadow.transform.localPosition = new Vector3(m_Shadow.transform.localPosition.x + m_ShadowOffset.x,
										   m_ShadowOffset.y,
										   m_Shadow.transform.localPosition.z + m_ShadowOffset.z);
		
	}
	
	public void FixedUpdate()
	{
		// A drinking customer stands still.
		if(m_DrinkTimer > 0f)
			return;
		
		float direction = -1f;
		float speed = m_Speed;
		
		if(m_LeaveTimer > 0f)
		{
			direction = 1f;
			speed = m_LeaveSpeed;
		}
		
		// Time.deltaTime inside FixedUpdate returns the fixed step. Without a leave timer the
		// customer walks toward negative x, and once leaving walks toward positive x at
		// m_LeaveSpeed.
		if(m_GameLogic.IsGameActive())
			transform.position += Vector3.right * Time.deltaTime * speed * direction;
	}
	
	public void ReturnFood()
	{
		// The returned mug uses the serve prefab, marked red and flagged BackToServer so HE_Food
		// slides it the other way.
		HE_Food food = ((GameObject)Instantiate(m_GameLogic.m_ServeMugPrefab)).GetComponent<HE_Food>();
		food.m_FoodType = HE_Food.FoodType.BackToServer;
		
		food.transform.position = m_ReturnFoodSpawn.position;
		food.transform.rotation = m_ReturnFoodSpawn.rotation;
		
		// HE_Food compares this table with the server's current row to decide whether the catch
		// counts.
		food.m_ServingTable = m_ServingTable;

		Renderer[] renderers = food.GetComponentsInChildren<Renderer>();
		
		foreach(Renderer r in renderers) r.material.SetColor("_Color", Color.red);
		
		HE_DifficultyTable diff = m_GameLogic.m_DifficultyTables[(int)m_GameLogic.m_CurrentDifficulty];
		food.m_Speed = Random.Range(diff.m_ReturnedMugSpeed[0], diff.m_ReturnedMugSpeed[1]);
		
		food.name = "Returned Food";
	}
	
	public void Leave()
	{
		// Marking full again makes passing mugs ignore a customer who is walking out.
		m_IsFull = true;
		
		m_LeaveTimer = 5f;
		
		StopDrink();		
		HE_DifficultyTable table = m_GameLogic.m_DifficultyTables[(int)m_GameLogic.m_CurrentDifficulty];
		
		// The integer Random.Range gives 0 to 99, so a chance of 30 returns the glass 30% of the
		// time. No glass is sent back while the next round is pending.
		if(Random.Range (0, 100) < table.m_ChanceToReturnGlass && m_GameLogic.NextRoundDelay <= 0f)
		{
			m_GameLogic.Play(m_GameLogic.sfx_gulp);
			
			ReturnFood();
			// Counts mugs in flight back to the server; HE_Food decrements it when one is caught.
			m_GameLogic.Collected_Food++;
			
			m_MugModel.gameObject.SetActive(false);
		}
		else
		{
			// An unreturned mug is reparented so it leaves with the customer.
			m_MugModel.transform.parent = m_MugLeavePosition;
			m_MugModel.transform.localPosition = Vector3.zero;
			m_MugModel.transform.localRotation = Quaternion.identity;
		}
		
		transform.rotation = Quaternion.Euler(m_GameLogic.RightRotation);
	}
	
	public bool IsIdle()
	{
		return m_DrinkTimer == 0f;
	}
	
	private void OnTriggerEnter(Collider other)
	{			
		// Walking all the way to the return area unserved counts as handled but also as an error.
		if(other.name == "ReturnArea")
		{
			m_GameLogic.Play(m_GameLogic.sfx_NotServedSound);
			m_GameLogic.m_CustomersHandled++;
			m_GameLogic.OnMakeError();
			m_GameLogic.CheckRoundOver();
			Destroy(gameObject);
		}
	}
}

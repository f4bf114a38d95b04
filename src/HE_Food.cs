/*
 * Moves a mug along its table each physics step, toward positive x when sent to customers and
 * toward negative x when a customer returns it. A served mug hitting an unfilled customer triggers
 * Drink, and one reaching "TableEndArea" breaks with a splat and an error. A returned mug is
 * caught at the server's end, and Collected checks that the server stands at the mug's own table.
 */
using UnityEngine;

public class HE_Food : MonoBehaviour {
	
	public enum FoodType
	{
		ToCustomer,
		BackToServer
	}
	
	public GameObject m_Effect_Splat_Prefab;
	public Transform m_TrailParticles;
	
	public int		m_MyTeam;
	public float	m_Speed = 7f;
	public bool		m_Inactive;
	
	public HE_GameLogic m_GameLogic;
	
	[HideInInspector]
	public Transform m_ServingTable;
	
	public FoodType m_FoodType = FoodType.ToCustomer;
	
	private Vector3 m_MoveDir;
	
	void Awake()
	{
		m_GameLogic = FindObjectOfType(typeof(HE_GameLogic)) as HE_GameLogic;
		
		if(!m_GameLogic.m_Initialzed)
		{
			Destroy(gameObject);
			return;
		}
	}
	
	void Start()
	{
		m_MoveDir = Vector3.right;
	}
	
	void FixedUpdate ()
	{						
		float direction = 1f;
		
		if(m_FoodType == FoodType.BackToServer)
			direction = -1f;
		
		if(m_GameLogic.IsGameActive())
			transform.position += m_MoveDir * Time.fixedDeltaTime * m_Speed * direction;
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(m_FoodType == FoodType.ToCustomer)
		{
			if(other.name == "TableEndArea")
			{
				m_GameLogic.Play(m_GameLogic.sfx_BreakSound);
				
				m_GameLogic.OnMakeError();
				Instantiate(m_Effect_Splat_Prefab, transform.position, Quaternion.LookRotation(Vector3.up));
			}
			else if(other.name != "TouchCollision" && !GameUtil.ContainsNoCase(other.name, "wall"))
				return;
			
			if(other.transform.parent)
			{
				HE_Customer customer = other.transform.parent.GetComponent<HE_Customer>();
				
				if(customer)
				{
					// m_Inactive stops one mug serving twice. Skipping a full customer leaves the
					// mug alive to slide on to the next one.
					if(m_Inactive || customer.m_IsFull)
						return;
					
					m_Inactive = true;
					customer.Drink();
					
					m_GameLogic.CheckRoundOver();
				}
			}

			// The trail is detached and stops emitting so its particles fade out on their own
			// after the mug is destroyed.
			m_TrailParticles.parent = null;
			m_TrailParticles.GetComponent<ParticleAnimator>().autodestruct = true;
			m_TrailParticles.GetComponent<ParticleEmitter>().emit = false;
		}
		else if(m_FoodType == FoodType.BackToServer)
		{
			if(other.name == "ReturnArea" || other.name == "Server" || other.name == "Tapper")
			{
				Collected();
				// Pairs with the increment in HE_Customer.Leave, so the counter tracks returned
				// mugs still on the tables.
				m_GameLogic.Collected_Food--;
				Debug.Log("Collected Food");
				
				m_GameLogic.CheckRoundOver();
			}
			else
				Debug.Log("Wierd collision of food with " + other.name);
			
			// Returned mugs are destroyed only by Collected; other contacts leave them moving.
			return;
		}
		
		Destroy(gameObject);
	}
	
	void Collected()
	{
		Debug.Log("Collected Food");
		m_Inactive = true;
		
		// Catching a returned mug counts only if the server is at the row the mug was sent down;
		// otherwise it smashes as an error.
		if(m_GameLogic.m_Server.m_CurrentRow != m_ServingTable)
		{	
			m_GameLogic.Play(m_GameLogic.sfx_MissedMug);
			m_GameLogic.OnMakeError();
			m_GameLogic.CheckRoundOver();
			
			Instantiate(m_Effect_Splat_Prefab, transform.position, Quaternion.LookRotation(Vector3.up));
		}
		else
		{	
			m_GameLogic.Play(m_GameLogic.sfx_CollectMug);
		}
		
		Destroy (gameObject);
		
	}
}

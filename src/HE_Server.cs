using UnityEngine;

/// <summary>
/// The player behind the bar. A tap picks the row drawn nearest the tap's height, moves there and
/// sends a mug down it.
/// </summary>
public class HE_Server : MonoBehaviour
{
	// One of HE_GameLogic.m_Rows; returned mugs count as caught only on this row.
	public Transform m_CurrentRow;
	
	private HE_GameLogic m_GameLogic;
	
	void Start()
	{
		m_GameLogic = FindObjectOfType(typeof(HE_GameLogic)) as HE_GameLogic;
		
		MoveTo(m_CurrentRow ? m_CurrentRow : m_GameLogic.m_Rows[0]);
	}
	
	void Update()
	{
		// No serving between rounds.
		if(!m_GameLogic.IsGameActive() || m_GameLogic.NextRoundDelay > 0f)
			return;
		
		foreach(Touch touch in Input.touches)
		{
			if(touch.phase == TouchPhase.Began)
			{
				MoveTo(RowAt(touch.position.y));
				Serve();
			}
		}
	}
	
	Transform RowAt(float screenY)
	{
		Transform best = m_CurrentRow;
		float bestDist = float.MaxValue;
		
		foreach(Transform row in m_GameLogic.m_Rows)
		{
			float dist = Mathf.Abs(Camera.main.WorldToScreenPoint(row.position).y - screenY);
			
			if(dist < bestDist)
			{
				best = row;
				bestDist = dist;
			}
		}
		return best;
	}
	
	void MoveTo(Transform row)
	{
		m_CurrentRow = row;
		transform.position = row.position;
	}
	
	void Serve()
	{
		// HE_Food slides a ToCustomer mug along +x from the row's start.
		Instantiate(m_GameLogic.m_ServeMugPrefab, m_CurrentRow.position, m_CurrentRow.rotation);
	}
}

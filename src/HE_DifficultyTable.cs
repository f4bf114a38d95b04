using UnityEngine;

/// <summary>
/// One Coco Chaos difficulty; HE_GameLogic.m_DifficultyTables holds them in Difficulty enum order.
/// Ranges are {min, max}.
/// </summary>
[System.Serializable]
public class HE_DifficultyTable
{
	// Percent, 0 to 100, that a customer who drank sends the mug back.
	public float	m_ChanceToReturnGlass = 30f;
	public float[]	m_ReturnedMugSpeed = {2f, 3f};
	public float[]	m_SpeedRange = {0.6f, 1f};
	
	// Seconds between two customers of a round.
	public float[]	m_SpawnInterval = {1.5f, 3f};
	
	// Round r (from 0) brings m_CustomersPerRound + r * m_CustomersAddedPerRound customers.
	public int		m_Rounds = 3;
	public int		m_CustomersPerRound = 4;
	public int		m_CustomersAddedPerRound = 2;
	
	// Broken mugs, unserved customers and missed returned mugs allowed before the game is over.
	public int		m_MaxErrors = 3;
}

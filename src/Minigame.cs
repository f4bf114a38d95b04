/*
 * Serializable data for a minigame: its name, a callback object name and an array of named,
 * described difficulty levels.
 */
using UnityEngine;

[System.Serializable]
public class MinigameDifficulty
{	
	public string GameName;
	public string CallbackObjectName;
	public DifficultyItem[ ] difficulties;
}

[System.Serializable]
public class DifficultyItem
{
    public string Name;
    public string Desc;
}

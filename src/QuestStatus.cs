using System;
using System.Collections.Generic;

/// <summary>
/// Saved progress of one quest. Public fields only, as SaveData is.
/// </summary>
[Serializable]
public class QuestStatus
{
	// Callers compare with >= and <, so the order is part of the meaning.
	public enum status
	{
		NotStarted,
		Started,
		Finished,
		Rewarded,
	}

	public string QuestID = string.Empty;
	public status Status = status.NotStarted;
	public bool Repeatable;
	// Single count of older saves; AmtDone2 holds one count per objective.
	public int AmtDone;
	public List<int> AmtDone2 = new List<int>();
	public string TargetNPC = string.Empty;
	// DateTime.Now.ToString() of the moment the reward was paid.
	public string LastCompletionTime = string.Empty;

	/// <summary>
	/// A quest never completed, or with an unreadable time, counts from DateTime.MinValue, so it is
	/// long past any wait.
	/// </summary>
	public TimeSpan GetTimeSinceCompleted()
	{
		DateTime completed;
		DateTime.TryParse(LastCompletionTime, out completed);
		return DateTime.Now - completed;
	}

	/// <summary>
	/// Makes the quest offerable again. AmtDone2 keeps one entry per objective, set back to 0,
	/// because a restarted quest reuses this record.
	/// </summary>
	public void ResetQuest()
	{
		Status = status.NotStarted;
		AmtDone = 0;
		if (AmtDone2 != null)
		{
			for (int i = 0; i < AmtDone2.Count; i++)
			{
				AmtDone2[i] = 0;
			}
		}
		TargetNPC = string.Empty;
	}
}

// Stands in for the device's local notifications plug-in (AndroidNotifications): keeps what is
// scheduled and prints each one; cancelling clears them.
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class AndroidNotifications
{
	static readonly List<KeyValuePair<string, int>> scheduled = new List<KeyValuePair<string, int>>();

	/// <summary>What is scheduled now: text and seconds from when it was scheduled.</summary>
	public static readonly ReadOnlyCollection<KeyValuePair<string, int>> Scheduled = scheduled.AsReadOnly();

	/// <summary>Takes "text;secondsFromNow" items joined by '|' (PUSH's form); they replace what was scheduled.</summary>
	public static void ScheduleNotifications(string s)
	{
		scheduled.Clear();
		foreach (string item in s.Split('|'))
		{
			int sep = item.LastIndexOf(';');
			int seconds;
			if (sep < 0 || !int.TryParse(item.Substring(sep + 1), out seconds)) continue;
			scheduled.Add(new KeyValuePair<string, int>(item.Substring(0, sep), seconds));
			UnityEngine.Hosting.Engine.Print("NOTIFICATION in " + seconds + "s: " + item.Substring(0, sep));
		}
	}

	public static void CancelAllNotifications()
	{
		scheduled.Clear();
	}
}

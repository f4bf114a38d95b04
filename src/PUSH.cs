/*
 * Keeps a buffer of local notifications keyed by string id, each holding its text and an absolute
 * fire time in seconds since ReferenceTime. RUN restores the buffer from PlayerPrefs as
 * "id,text,time;" triplets, drops expired entries and sets STARTED. Scheduling and unscheduling do
 * nothing until RUN has run. Each change pushes the whole pending buffer to the Android plugin,
 * sorted by fire time. QUIT and REFRESH write the still-pending entries back to PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;
using System;

public static class PUSH  {

	public static string action = "Check it out!";

	/// <summary>
	/// Holds id mapped to (text, absolute fire time). It is null until RUN or CLEAR creates it.
	/// </summary>
	public static Dictionary<string, KeyValuePair<string, int>> SendBuffer;
	public static bool STARTED = false;
	public static DateTime ReferenceTime = new DateTime(2011, 1, 1);

	public static int Last_Toy_Sent_Time;

	public static void scheduleLocalNotification (string GUID, string text, int secondsFromNow)
	{
		if( !STARTED ) return;
		if( string.IsNullOrEmpty( GUID ) ) return;
		
		try{
			// Scheduling an existing id replaces its earlier entry.
			if( SendBuffer.ContainsKey( GUID ) )
				SendBuffer.Remove( GUID );
			
			SendBuffer.Add( GUID, new KeyValuePair<string, int>( text, 
				Get_Current_Time() + secondsFromNow) );

			// Passes the whole buffer to the device, including the new entry.
			DeviceScheduleNotification( secondsFromNow, text, action );
		}catch{
			Debug.Log("FAILED to schedule a local notification");
		}
	}
	
	public static void unscheduleLocalNotification (string GUID)
	{
		if( !STARTED ) return;
		if( string.IsNullOrEmpty( GUID ) ) return;
		
		Debug.Log("---------------------CANCLED ONE "+GUID);

		try{
			SendBuffer.Remove( GUID );
			// Reschedules the remaining entries and saves them.
			REFRESH(false);
		}catch{
			Debug.Log("FAILED to unschedule a local notification");
		}
	} 
	
	public static void CLEAR ()
	{
		DeviceClearNotifications ();
		SendBuffer = new Dictionary<string, KeyValuePair<string, int>>();
	}
	
	public static void REFRESH ( bool isDroidRescheduleHack)
	{
		if( !STARTED ) return;
		
		int currentTime = Get_Current_Time ();
		
		// Cancels everything on the device first, because the buffer is rescheduled in full below.
		DeviceClearNotifications ();
		
		
		string NewBufferString = string.Empty;
		int timeforEntry = 0;

		Dictionary<string, KeyValuePair<string, int>> NewBuffer = 
			new Dictionary<string, KeyValuePair<string, int>>();

		Dictionary<string, KeyValuePair<string, int>> NewBufferDroidHack = null;

		if(isDroidRescheduleHack)
		{
			NewBufferDroidHack = new Dictionary<string, KeyValuePair<string, int>>();
		}
		
		foreach( KeyValuePair<string, KeyValuePair<string, int>> element in SendBuffer)
		{
			timeforEntry = element.Value.Value - currentTime;
			
			if( element.Value.Value > 0 && timeforEntry > 0 )
			{
				// With isDroidRescheduleHack set, only entries more than 30 seconds away are sent
				// to the device. SendBuffer is then restored to every pending entry, so saving and
				// later refreshes still see all of them.
				if(NewBufferDroidHack != null && timeforEntry > 30)
				{
					NewBufferDroidHack.Add(element.Key, element.Value);
				}
				NewBuffer.Add(element.Key, element.Value);
				NewBufferString += element.Key+","+element.Value.Key+","+element.Value.Value.ToString()+";";
			}
		}
		
		
		SendBuffer = NewBuffer;

		if(NewBufferDroidHack != null)
		{
			// Old buffer holds all -- new buffer contains only droid-safe time deltas
			SendBuffer = NewBufferDroidHack;
		}

		DeviceScheduleNotification( 0, string.Empty, string.Empty );

		if(NewBufferDroidHack != null)
		{
			// make sure buffer holds old buffer in order to update time deltas
			SendBuffer = NewBuffer;
		}
		
		// Persists only the entries that have not expired.
		PlayerPrefs.SetString ("push_buffer", NewBufferString);
	}
	
	/// <summary>
	/// This value is an int, so it covers about 68 years after 2011 before overflowing.
	/// </summary>
	public static int Get_Current_Time()
	{
		// Seconds since ReferenceTime, truncated to int.
		return (int) (DateTime.Now - ReferenceTime).TotalSeconds;
	}
	
	public static void SetLastToySentTime ()
	{
		Last_Toy_Sent_Time = Get_Current_Time();
		PlayerPrefs.SetInt("last_toy_sent_time", Last_Toy_Sent_Time);
	}
	
	public static void RUN (  )
	{
		// Saved fire times are relative to this reference.
		ReferenceTime = DateTime.Parse ("2011-01-01T00:00:00");
		
		unscheduleLocalNotification ("missu");
		
		Last_Toy_Sent_Time = PlayerPrefs.GetInt("last_toy_sent_time", 0);
		DeviceClearNotifications ();
		
		int currentTime = Get_Current_Time (); 
		
		bool didParse;
		string[] fields ;
		int parsedTime = 0;

		
		string buffer_string = PlayerPrefs.GetString ("push_buffer", string.Empty);
		string[] triplets  = buffer_string.Split (';');
		SendBuffer = new Dictionary<string, KeyValuePair<string, int>>();
		
		foreach( string notification in triplets)
		{
			if(string.IsNullOrEmpty(notification))
				continue;
			
			fields = notification.Split (',');
			parsedTime = 0;

			// A triplet with fewer than three fields, like a failed number parse, is skipped.
			didParse = fields.Length >= 3 && int.TryParse(fields[2], out parsedTime);
			
			// Entries whose fire time has already passed are dropped rather than rescheduled.
			if(!didParse || (parsedTime-currentTime <= 0)) continue;

			SendBuffer.Add(fields[0], new KeyValuePair<string, int>(fields[1], parsedTime));
		}

		DeviceScheduleNotification( 0, string.Empty, string.Empty );

		
		// Set last, so no scheduling call takes effect before the buffer is loaded.
		STARTED = true;
	}
	
	public static void QUIT ()
	{	
		// Does nothing if RUN has not set STARTED.
		if( !STARTED ) return;
		
		int currentTime = Get_Current_Time ();
		
		string NewBufferString = string.Empty;
		int timeforEntry = 0;
		
		foreach( KeyValuePair<string, KeyValuePair<string, int>> element in SendBuffer)
		{
			timeforEntry = element.Value.Value - currentTime;
			
			if( timeforEntry > 0 )
			{
				NewBufferString += element.Key+","+element.Value.Key+","+element.Value.Value.ToString()+";";
			}
		}
		
		PlayerPrefs.SetString ("push_buffer", NewBufferString);
		// Clearing STARTED makes later schedule calls no-ops until RUN runs again.
		STARTED = false;
	}
	
	/// <summary>
	/// Sends the plugin every pending entry as "text;secondsLeft", joined by "|" in order of fire
	/// time. For example, entries due in 120 and 30 seconds become "B;30|A;120".
	/// </summary>
	static void DeviceScheduleNotification( int secondsFromNow, string text, string action)
	{
		List<KeyValuePair<string, int>> the_list = new List<KeyValuePair<string, int>> ();
		int currentTime = Get_Current_Time ();
		int timeforEntry;

		foreach( KeyValuePair<string, KeyValuePair<string, int>> element in SendBuffer)
		{
			timeforEntry = element.Value.Value - currentTime;

			if( element.Value.Value > 0 && timeforEntry > 0 )
			{
				the_list.Add(element.Value);
			}
		}

		the_list.Sort(
			delegate(KeyValuePair<string, int> a,  KeyValuePair<string, int> b)
			{
				return a.Value == b.Value ? 0 : a.Value < b.Value ? -1 : 1;
			}
		);

		string conc_text = string.Empty;

		for(int i = 0; i < the_list.Count; i ++ )
		{		
			KeyValuePair<string, int> element = the_list[i];

			// The offset is recomputed for each entry, so it can be a second lower than the time
			// left checked in the filter above.
			conc_text += element.Key + ";" + (element.Value - Get_Current_Time());
			if(i+1 < the_list.Count)
				conc_text += "|";
		}
		AndroidNotifications.ScheduleNotifications (conc_text);
	}
	
	static void DeviceClearNotifications()
	{
		AndroidNotifications.CancelAllNotifications ();
	}


}

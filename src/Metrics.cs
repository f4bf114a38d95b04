using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class Metrics : MonoBehaviour
{

    // NOTE:
    // If Minutes_Between_Clear_Buffer is 0, make sure you call Clear_Buffers() externally somewhere to make sure that the buffer doesn't overflow.
    // If SEND_MESSAGES_ON_LEVEL_LOAD is false, make sure you call Clear_Buffers() externally somewhere to make sure that the buffer doesn't overflow.

    public int Max_Messages_Stored = 100; // If it is not able to make a request, store this many on each buffer before having to remove older ones.
    public int Minutes_Between_Clear_Buffer = 5; // If this is 0, you have to make sure you call Clear_Buffers yourself. 
    public bool SEND_MESSAGES_ON_LEVEL_LOAD = false; // Should you send messages or clear buffers on level load?
    public int Maximum_Dates_To_Buffer = 3; // The maximum number of snapshots the user will use up on the device to store unsent messages.
    public int Connection_Attempts_Before_Fail = 10; // The maximum number of times it will try to make a connection before aborting.	
    public string Debugstring = string.Empty;
    public string URL = "http://api.metrics.example:8080/santaapi/api/json/v2"; // Where the events are posted.

    private bool UNABLE_TO_CONNECT = false;

    private bool FINISHED_WITH_BUFFER = false;

    private int Unsent_In_Count = 0;
    private int Unsent_Out_Count = 0;

    private int Connection_Attempts = 0;

    Hashtable headers = null;

	/// <summary>
	/// Only one instance may live: a second copy of this object destroys itself.
	/// </summary>
	void Awake() {
		if( GLOBAL.METRIC ) Destroy( gameObject );
		GLOBAL.METRIC = true;
	}

    IEnumerator Start()
    {
        DontDestroyOnLoad(gameObject);
        // This must be set before SendJSON is started through METRIC.m below.
        METRIC.m = this;
        PUSH.RUN();
        // Awaited before the date check so that UNABLE_TO_CONNECT reflects this session's attempt
        // to send.
        yield return Clear_Buffers();

        string last_run_date = Retrieve_Local_Data("last_run_date", string.Empty);
        DateTime time_now = DateTime.Now;
        // The parts are joined without padding. For example, 5 March 2024 gives "532024".
        string current_run_time = time_now.Day.ToString() + time_now.Month.ToString() + time_now.Year.ToString();

        // Runs only on the first launch of a new day when this session's flush could not connect.
        // The merged buffer moves to "unsent_" plus the old date. "dates" and "dates_count"
        // are parallel slash-separated lists: entry i of "dates_count" is the sent count for entry
        // i of "dates", starting at the count already sent from the buffer.
        if (current_run_time != last_run_date && last_run_date != string.Empty && UNABLE_TO_CONNECT)
        {
            string unsent_messages = Merge_Buffers();

            Store_Local_Data("unsent_" + last_run_date, unsent_messages);
            Store_Local_Data("unsent_out", string.Empty);

            string dates_to_buffer = Retrieve_Local_Data("dates", string.Empty);
            if (dates_to_buffer != string.Empty)
            {
                dates_to_buffer = dates_to_buffer + "/";
            }

            dates_to_buffer = dates_to_buffer + last_run_date;

            Store_Local_Data("dates", dates_to_buffer);

            string dates_to_buffer_count = Retrieve_Local_Data("dates_count", string.Empty);

            if (dates_to_buffer_count != string.Empty)
            {
                dates_to_buffer_count = dates_to_buffer_count + "/";
            }

            dates_to_buffer_count = dates_to_buffer_count + Retrieve_Local_Data("sent_messages_count", 0);

            Store_Local_Data("dates_count", dates_to_buffer_count);
            Store_Local_Data("sent_messages_count", 0);
        }
        Store_Local_Data("last_run_date", current_run_time);

        StartCoroutine(Clear_Old_Buffers());

        if (Minutes_Between_Clear_Buffer > 0)
        {
            // For example, 5 minutes repeats every 300 seconds.
            float seconds_between_clear_buffer = (Minutes_Between_Clear_Buffer * 60);
            InvokeRepeating("Clear_Buffers", seconds_between_clear_buffer, seconds_between_clear_buffer);
        }
        StartCoroutine(METRIC.m.SendJSON());
    }

    IEnumerator Clear_Old_Buffers()
    {
        // An empty "dates" value splits into one empty entry, so the loop still runs once with the
        // key "unsent_".
        string[] dates_to_buffer = Retrieve_Local_Data("dates", string.Empty).Split('/');
        string[] dates_to_buffer_count = Retrieve_Local_Data("dates_count", string.Empty).Split('/');

        for (int i = 0; i < dates_to_buffer.Length; i++)
        {
            string unsent_messages = Retrieve_Local_Data("unsent_" + dates_to_buffer[i], string.Empty);
            if (unsent_messages != string.Empty)
            {
                int sent_messages_count;
                bool success = Int32.TryParse(dates_to_buffer_count[i], out sent_messages_count);
                if (!success)
                {
                    sent_messages_count = 0;
                }

                int skip_messages = sent_messages_count;

                foreach (string unsent_message in unsent_messages.Split('/'))
                {
                    if (sent_messages_count < skip_messages)
                    {
                        sent_messages_count++;
                    }
                    else
                    {
                        yield return sendFromBuffer(unsent_message);

                        if (UNABLE_TO_CONNECT)
                        {
                            break;
                        }
                        sent_messages_count++;
                        dates_to_buffer_count[i] = sent_messages_count.ToString();
                        // The count is saved after every successful send so that progress survives
                        // a quit part way through.
                        Store_Local_Data("dates_count", string.Join("/", dates_to_buffer_count, i, dates_to_buffer_count.Length - i));
                    }
                }
            }

            if (UNABLE_TO_CONNECT) yield break; // kept, with its sent count, for the next try
            // Entry i, the first one still stored, is dropped from both lists together to keep them
            // parallel.
            string[] temp_dates_to_buffer_count = new string[dates_to_buffer_count.Length - 1 - i];
            for (int j = 0; j < temp_dates_to_buffer_count.Length; j++)
            {
                temp_dates_to_buffer_count[j] = dates_to_buffer_count[j + 1 + i];
            }

            Store_Local_Data("dates_count", string.Join("/", temp_dates_to_buffer_count));

            string[] temp_dates_to_buffer = new string[dates_to_buffer.Length - 1 - i];
            for (int j = 0; j < temp_dates_to_buffer.Length; j++)
            {
                temp_dates_to_buffer[j] = dates_to_buffer[j + 1 + i];
            }

            Store_Local_Data("dates", string.Join("/", temp_dates_to_buffer));

            Deallocate_Local_Data("unsent_" + dates_to_buffer[i]);
        }
    }

    string Merge_Buffers()
    {
        string unsent_in = Retrieve_Local_Data("unsent_in", string.Empty);
        Store_Local_Data("unsent_in", string.Empty);

        string unsent_out = Retrieve_Local_Data("unsent_out", string.Empty);

        // From here on Store_Unsent_Message writes to "unsent_out" instead of "unsent_in".
        FINISHED_WITH_BUFFER = true;

        // With Max_Messages_Stored 100 and Unsent_In_Count 60: Messages_to_Remove is 40 and
        // Messages_to_Delete is 20.
        int Messages_to_Remove = Max_Messages_Stored - Unsent_In_Count;

        int Messages_to_Delete = Unsent_In_Count - Messages_to_Remove;

        int temp_index = 0;

        while (Messages_to_Delete > 0)
        {
            temp_index = unsent_out.IndexOf('/', temp_index) + 1;
            // With no '/' left, the rest of the buffer goes too.
            if (temp_index == 0) temp_index = unsent_out.Length;
            Messages_to_Delete--;
        }

        unsent_out = unsent_out.Substring(temp_index);

        if (unsent_in != string.Empty && unsent_out != string.Empty)
        {
            unsent_in = unsent_in + "/";
        }

        // The incoming messages come first, then the outgoing ones. The combined text is both
        // stored as "unsent_out" and returned.
        unsent_in = unsent_in + unsent_out;

        Store_Local_Data("unsent_out", unsent_in);

        return unsent_in;
    }

    IEnumerator Clear_Buffers()
    {
        // The attempt counter and the failure flag restart with every flush, so each call gets a fresh set of retries.
        Connection_Attempts = 0;
        UNABLE_TO_CONNECT = false;

        // Let's combine all the buffers and process them in one go.

        string unsent_messages = Merge_Buffers();

        // Get the offset for the number of messages from this date that were sent already.
        int sent_messages_count = Retrieve_Local_Data("sent_messages_count", 0);

        int skip_messages = sent_messages_count;

        foreach (string unsent_message in unsent_messages.Split('/'))
        {
            if (sent_messages_count < skip_messages)
            {
                sent_messages_count++;
            }
            else
            {
                yield return sendFromBuffer(unsent_message);

                if (UNABLE_TO_CONNECT)
                {
                    break;
                }
                sent_messages_count++;
                // The count is saved after each send for the same reason as in Clear_Old_Buffers.
                Store_Local_Data("sent_messages_count", sent_messages_count);
            }
        }

        // If we cleaned the buffer successfully, reset this variable to after the buffer has been cleared.
        if (UNABLE_TO_CONNECT) yield break;
        sent_messages_count = 0;
        Store_Local_Data("sent_messages_count", sent_messages_count);

        Store_Local_Data("unsent_out", string.Empty);
        FINISHED_WITH_BUFFER = true;
    }

    public void SendData(string value)
    {
        string timestamp = PUSH.Get_Current_Time().ToString();
        StartCoroutine(send(value, timestamp, false));
    }

    /// <summary>
    /// An entry with no '|' is skipped. This includes the single empty string produced by splitting
    /// an empty buffer. A failed send is tried again until the attempts run out.
    /// </summary>
    public IEnumerator sendFromBuffer(string data)
    {
        string[] send_data = data.Split('|');
        if (send_data.Length < 2)
        {
            yield break;
        }
        string value = string.Join("|", send_data, 0, send_data.Length - 1);
        string timestamp = send_data[send_data.Length - 1];
        int attempts;
        do
        {
            attempts = Connection_Attempts;
            yield return send(value, timestamp, true);
        } while (Connection_Attempts > attempts);
    }

    /// <summary>
    /// Failed live sends are stored as "value|timestamp". Buffered ones are not stored again, so a
    /// retried message isn't duplicated. A "failure" reply stores the message either way. With
    /// Connection_Attempts_Before_Fail at 10, the first ten errors only count and the eleventh sets
    /// UNABLE_TO_CONNECT.
    /// </summary>
    public IEnumerator send(string value, string timestamp, bool buffered)
    {
        string jsonString = "{\"_t\":\"mfmessage\",\"header\":{\"_t\":\"mfheader\"},\"body\":{\"_t\":\"postEvent\",\"event\":{\"uuid\":\"" + SystemInfo.deviceUniqueIdentifier.ToString() + "\",\"value\":\"" + value + "\",\"sendtime\":\"" + timestamp + "\"}}}";
        WWWForm form = new WWWForm();
        form.AddField("json", jsonString);
        WWW www = new WWW(URL, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("send error " + www.error);
            if (Connection_Attempts < Connection_Attempts_Before_Fail)
            {
                Connection_Attempts++;
            }
            else
            {
                UNABLE_TO_CONNECT = true;
            }
            if (!buffered)
            {
                Store_Unsent_Message(value + "|" + timestamp);
            }
        }
        else if (www.text == "failure")
        {
            Store_Unsent_Message(value + "|" + timestamp);
        }
    }

    /// <summary>
    /// Messages go to "unsent_in" until Merge_Buffers sets FINISHED_WITH_BUFFER, and to
    /// "unsent_out" after that. Once a buffer is over Max_Messages_Stored, its first entry (up to and
    /// including its first '/') is cut off before appending.
    /// </summary>
    void Store_Unsent_Message(string unsent_message)
    {
        string unsent_messages;

        // Figure out which buffer to get data from

        if (FINISHED_WITH_BUFFER)
        {
            if (Unsent_Out_Count > Max_Messages_Stored)
            {
                if (Unsent_In_Count > Max_Messages_Stored)
                {
                    unsent_messages = Retrieve_Local_Data("unsent_out", string.Empty);
                    unsent_messages = unsent_messages.Substring(unsent_messages.IndexOf('/') + 1);
                }
                else
                {
                    unsent_messages = Retrieve_Local_Data("unsent_out", string.Empty);
                }
            }
            else
            {
                unsent_messages = Retrieve_Local_Data("unsent_out", string.Empty);
            }
            Unsent_Out_Count++;
        }
        else
        {
            if (Unsent_In_Count > Max_Messages_Stored)
            {
                unsent_messages = Retrieve_Local_Data("unsent_in", string.Empty);
                unsent_messages = unsent_messages.Substring(unsent_messages.IndexOf('/') + 1);
            }
            else
            {
                unsent_messages = Retrieve_Local_Data("unsent_in", string.Empty);
            }

            Unsent_In_Count++;
        }

        if (unsent_messages != string.Empty)
        {
            unsent_messages = unsent_messages + "/";
        }

        unsent_messages = unsent_messages + unsent_message;

        // Store the buffer

        if (FINISHED_WITH_BUFFER)
        {
            Store_Local_Data("unsent_out", unsent_messages);
        }
        else
        {
            Store_Local_Data("unsent_in", unsent_messages);
        }
    }

    IEnumerator OnLevelWasLoaded(int level)
    {
        if (SEND_MESSAGES_ON_LEVEL_LOAD)
        {
            // A flush runs here only after Merge_Buffers has run at least once.
            if (FINISHED_WITH_BUFFER)
            {
                yield return Clear_Buffers();
            }

            StartCoroutine(Clear_Old_Buffers());
        }
    }

    void Store_Local_Data(string name, int value)
    {
        PreviewLabs.PlayerPrefs.SetInt(name, value);
    }

    void Store_Local_Data(string name, string value)
    {
        PreviewLabs.PlayerPrefs.SetString(name, value);
    }

    int Retrieve_Local_Data(string name, int value)
    {
        return PreviewLabs.PlayerPrefs.GetInt(name, value);
    }

    string Retrieve_Local_Data(string name, string value)
    {
        return PreviewLabs.PlayerPrefs.GetString(name, value);
    }

    void Deallocate_Local_Data(string name)
    {
        PreviewLabs.PlayerPrefs.DeleteKey(name);
    }

	void OnApplicationQuit()
	{
        PUSH.scheduleLocalNotification("missu","Your elves miss you!", 259200);
		PUSH.QUIT();
    }
    /// <summary>
    /// AD METHODS
    /// </summary>

    public IEnumerator SendJSON()
    {
        string jsonString =
                @"{
			""_t"": ""mfmessage"",
			""header"": {
			""_t"": ""mfheader""
			},
			""body"": {
			""_t"": ""getAd""
			}
			}";
        WWWForm form = new WWWForm();
        form.AddField("json", jsonString);

        WWW www = new WWW(MFAPI.GetInstance().url, form);
        yield return www;

        //If there is an error display it
        if (www.error != null)
        {
            Debug.Log("SendJSON error " + www.error);
            www.Dispose();
        }
        else
        {
            Debug.Log("SendJSON error " + www.error);

            //If there is no error parse the JSON string into Unity
            string responseText = www.text;
            Debug.Log(responseText);

            // The value is read as the text between the first and second quote after the key. For
            // example, "mediaUrl":"abc",... splits into "", "abc" and the rest.
            string keyName = "\"mediaUrl\":";
            int keyIndex = responseText.IndexOf(keyName);
            string[] parts = responseText.Substring(keyIndex + keyName.Length).Split(new char[] { '"' }, 3);
            GarraRo.PictureURL = parts[1];
            Debug.Log("Ad picture URL: " + GarraRo.PictureURL);

            keyName = "\"linkUrl\":";
            keyIndex = responseText.IndexOf(keyName);
            parts = responseText.Substring(keyIndex + keyName.Length).Split(new char[] { '"' }, 3);
            GarraRo.LinkURL = parts[1];

        WWW pictureWWW = new WWW(GarraRo.PictureURL);
        yield return pictureWWW;

        if (string.IsNullOrEmpty(pictureWWW.error))
        {
            // The previous texture is destroyed before it is replaced so that old downloads do not
            // stay in memory.
            if(GarraRo.MostRecentlyDownloadedPicture)
                Destroy(GarraRo.MostRecentlyDownloadedPicture);
            GarraRo.MostRecentlyDownloadedPicture = pictureWWW.texture;
            GarraRo.DownloadedPictureSuccessfully = true;
        }
        pictureWWW.Dispose();

        www.Dispose();
        }
    }
}//END CLASS

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One form POST. The WWW is awaited by a runner object that survives scene loads; when it is
/// done funcFinishCallback gets it if there was no error, else funcFailCallback.
/// </summary>
public class HTTPRequest
{
	public Action<WWW> funcFinishCallback;
	public Action<WWW> funcFailCallback;

	private string url;

	public static HTTPRequest requestWithURL(string url)
	{
		HTTPRequest request = new HTTPRequest();
		request.url = url;
		return request;
	}

	public void POST(Dictionary<string, string> form)
	{
		WWWForm wwwForm = new WWWForm();
		foreach (KeyValuePair<string, string> field in form)
		{
			wwwForm.AddField(field.Key, field.Value);
		}
		GameObject runnerObject = new GameObject("HTTPRequest");
		UnityEngine.Object.DontDestroyOnLoad(runnerObject);
		Runner runner = runnerObject.AddComponent<Runner>();
		runner.StartCoroutine(runner.Wait(new WWW(this.url, wwwForm), this));
	}

	public class Runner : MonoBehaviour
	{
		public IEnumerator Wait(WWW www, HTTPRequest request)
		{
			yield return www;
			// Destroyed at the end of the frame, even if a callback throws.
			Destroy(gameObject);
			if (www.error == null)
			{
				if (request.funcFinishCallback != null)
				{
					request.funcFinishCallback(www);
				}
			}
			else if (request.funcFailCallback != null)
			{
				request.funcFailCallback(www);
			}
		}
	}
}

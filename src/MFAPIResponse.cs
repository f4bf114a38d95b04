/*
 * Wraps a finished WWW request and parses its text as JSON on demand, caching the result for later
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class MFAPIResponse : IResponse
{
	public MFAPIResponse(WWW www)
	{
		this.www = www;
	}

	public Dictionary<string, object> parsedResponse()
	{
		Debug.Log(this.www.text.ToString());
		// Parsing happens once, but a reply that parses to null is parsed again on every call, and
		// every call logs the raw text.
		if (this._fullResponse == null)
		{
			this._fullResponse = (Dictionary<string, object>)MiniJSON.Json.Deserialize(this.www.text);
		}
		return this._fullResponse;
	}

	public Dictionary<string, object> parsedBody()
	{
		// Throws if the reply has no "body" key or if that value is not an object.
		return (Dictionary<string, object>)this.parsedResponse()["body"];
	}

	public WWW www;

	private Dictionary<string, object> _fullResponse;
}

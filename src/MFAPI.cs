/*
 * Sends JSON messages to a web API over HTTP POST and hands each reply to caller callbacks.
 * GetInstance returns a single shared component, which it finds in the scene or creates from a
 * Resources prefab, and Awake records that component and keeps it across scene loads. Start picks
 * the target URL from serverToUse. A browser page can later call Initialize to overwrite that URL
 * and set the access token, which each later message carries in its header. Every Post overload
 * funnels into the four-argument one, which wraps the body in an envelope from emptyMessage,
 * serializes it with MiniJSON and posts it as the form field "json".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MFAPI : MonoBehaviour
{
	/// <summary>
	/// Returns the cached instance, else a scene object named "MFAPI", else a new copy of the
	/// Resources prefab renamed "MFAPI" so later Find calls see it; if the object found has no
	/// MFAPI component, the result is null.
	/// </summary>
	public static MFAPI GetInstance()
	{
		if (MFAPI._instance == null)
		{
			GameObject existing = GameObject.Find("MFAPI");
			if (existing)
			{
				MFAPI._instance = existing.GetComponent<MFAPI>();
			}
			else
			{
				GameObject prefab = (GameObject)Resources.Load("Extras/MFAPI", typeof(GameObject));
				GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
				instance.name = "MFAPI";
				MFAPI._instance = instance.GetComponent<MFAPI>();
			}
		}
		return MFAPI._instance;
	}

	/// <summary>
	/// True only after Initialize has stored a URL and token; nothing here sets it back to false.
	/// </summary>
	public bool Ready
	{
		get
		{
			return this.ready;
		}
	}

	private void Awake()
	{
		// DontDestroyOnLoad is applied once per component; the component then becomes the shared
		// instance, replacing any earlier one.
		if (!this.DontDestroyCalled)
		{
			this.DontDestroyCalled = true;
			UnityEngine.Object.DontDestroyOnLoad(this);
		}
		MFAPI._instance = this;
	}

	private void Start()
	{
		// If Initialize ran before Start, this replaces the URL that Initialize set.
		switch (this.serverToUse)
		{
		case MFAPI.serverType.localhost:
			this.url = this.localhost_URL;
			break;
		case MFAPI.serverType.dev:
			this.url = this.dev_URL;
			break;
		case MFAPI.serverType.prod:
			this.url = this.prod_url;
			break;
		default:
			this.url = "https://api.gameservice.example/santaapi/api/json/v2";
			break;
		}
	}

	/// <summary>
	/// Expects "url|token". With fewer than two parts, parts[1] throws, and any parts after the
	/// token are dropped.
	/// </summary>
	public void Initialize(string UrlAndToken)
	{
		Application.ExternalCall("LogOnBrowser", new object[]
		{
			"enter Initialize"
		});
		string[] parts = UrlAndToken.Split(new char[]
		{
			'|'
		});
		this.url = parts[0];
		this.accessToken = parts[1];
		this.ready = true;
		Application.ExternalCall("LogOnBrowser", new object[]
		{
			"url: " + this.url
		});
		// Only whether the token is empty is logged, never the token itself.
		Application.ExternalCall("LogOnBrowser", new object[]
		{
			"accessToken: " + (string.IsNullOrEmpty(this.accessToken) ? "<empty>" : "<hidden>")
		});
		Application.ExternalCall("LogOnBrowser", new object[]
		{
			"fin Initialize"
		});
	}

	public void UnityReadyToBrowser()
	{
		// Logs first, then calls the page's OnUnityReady function with no arguments.
		Application.ExternalCall("LogOnBrowser", new object[]
		{
			"call OnUnityReady"
		});
		Application.ExternalCall("OnUnityReady", new object[0]);
	}

	public void Post(string message, Dictionary<string, object> bodyParams, MFAPI.ResponseDelegate res, MFAPI.ResponseDelegate fail)
	{
		// Caller parameters are copied after the "_t" type tag, so a parameter named "_t"
		// overwrites it; Post("getUser", {"id": 5}) sends
		// {"_t":"mfmessage","header":{"_t":"mfheader","fbtoken":token},"body":{"_t":"getUser","id":5}}.
		Dictionary<string, object> envelope = this.emptyMessage();
		Dictionary<string, object> body = (Dictionary<string, object>)envelope["body"];
		body["_t"] = message;
		foreach (KeyValuePair<string, object> param in bodyParams)
		{
			body[param.Key] = param.Value;
		}
		string json = MiniJSON.Json.Serialize(envelope);
		HTTPRequest httprequest = HTTPRequest.requestWithURL(this.url);
		// Each callback wraps the WWW in a new MFAPIResponse; a null callback leaves that handler
		// unset on the request.
		if (res != null)
		{
			httprequest.funcFinishCallback = delegate(WWW www)
			{
				MFAPIResponse response = new MFAPIResponse(www);
				res(response);
			};
		}
		if (fail != null)
		{
			httprequest.funcFailCallback = delegate(WWW www)
			{
				MFAPIResponse response = new MFAPIResponse(www);
				fail(response);
			};
		}
		Dictionary<string, string> form = new Dictionary<string, string>();
		form["json"] = json;
		httprequest.POST(form);
	}

	/// <summary>
	/// The shorter overloads fill in an empty parameter dictionary and null callbacks.
	/// </summary>
	public void Post(string message, Dictionary<string, object> bodyParams, MFAPI.ResponseDelegate res)
	{
		this.Post(message, bodyParams, res, null);
	}

	public void Post(string message, MFAPI.ResponseDelegate res, MFAPI.ResponseDelegate fail)
	{
		this.Post(message, new Dictionary<string, object>(), res, fail);
	}

	public void Post(string message, MFAPI.ResponseDelegate res)
	{
		this.Post(message, new Dictionary<string, object>(), res);
	}

	public void Post(string message)
	{
		this.Post(message, new Dictionary<string, object>(), null, null);
	}

	/// <summary>
	/// The token is read when the envelope is built, so a message sent before Initialize carries
	/// whatever accessToken held then, which may be an Inspector value or null.
	/// </summary>
	private Dictionary<string, object> emptyMessage()
	{
		return new Dictionary<string, object>
		{
			{
				"_t",
				"mfmessage"
			},
			{
				"header",
				new Dictionary<string, object>
				{
					{
						"_t",
						"mfheader"
					},
					{
						"fbtoken",
						this.accessToken
					}
				}
			},
			{
				"body",
				new Dictionary<string, object>()
			}
		};
	}

	private static MFAPI _instance;

	private bool ready;

	private bool DontDestroyCalled;

	public MFAPI.serverType serverToUse;

	public string accessToken;

	/// <summary>
	/// Inspector-editable endpoints; Start copies one of them into url, which is the address Post
	/// sends to.
	/// </summary>
	public string prod_url = "https://api.gameservice.example/santaapi/api/json/v2";

	public string dev_URL = "https://dev1.gameservice.example/santaapi/api/json/v2";

	public string localhost_URL = "http://localhost:8080/santaapi/api/json/v2";

	public string url = "https://api.gameservice.example/santaapi/api/json/v2";

	/// <summary>
	/// Receives each reply as an IResponse; Post passes an MFAPIResponse.
	/// </summary>
	public delegate void ResponseDelegate(IResponse res);

	public enum serverType
	{
		localhost,
		dev,
		prod
	}
}

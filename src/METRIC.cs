using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Entry point for metric events. Metrics.Start sets m; events sent before that are kept and
/// handed to it as soon as it is set.
/// </summary>
public static class METRIC
{
	static Metrics _m;
	static List<string> pending = new List<string>();

	public static Metrics m
	{
		get
		{
			return _m;
		}
		set
		{
			_m = value;
			while (_m && pending.Count > 0)
			{
				string s = pending[0];
				pending.RemoveAt(0);
				_m.SendData(s);
			}
		}
	}

	public static void SEND(string s)
	{
		if (_m)
		{
			_m.SendData(s);
		}
		else
		{
			pending.Add(s);
		}
	}
}

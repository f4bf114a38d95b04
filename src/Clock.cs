using System;

public static class Clock
{
	/// <summary>
	/// Server times are milliseconds since 1970-01-01 UTC; the result is local time.
	/// </summary>
	public static DateTime FromMillisecondsSinceUnixEpoch(long ms)
	{
		return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;
	}
}

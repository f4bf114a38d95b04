using System.Collections.Generic;

/// <summary>
/// A server reply: the whole parsed message and its "body".
/// </summary>
public interface IResponse
{
	Dictionary<string, object> parsedResponse();
	Dictionary<string, object> parsedBody();
}

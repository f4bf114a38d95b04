// Stands in for the MiniJSON plug-in (MiniJSON.Json): JSON text to and from plain .NET objects,
// the parsing and writing handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, numbers long
		/// (or double when not integral), then string, bool or null. Invalid JSON gives null.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return ToObject(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l)) return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>Dictionaries, lists, strings, numbers, bools and null; anything else as its ToString().</summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(w, obj);
				return System.Text.Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object obj)
		{
			if (obj == null) w.WriteNullValue();
			else if (obj is string || obj is char || obj is Enum) w.WriteStringValue(obj.ToString());
			else if (obj is bool) w.WriteBooleanValue((bool)obj);
			else if (obj is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry de in (IDictionary)obj)
				{
					w.WritePropertyName(de.Key.ToString());
					Write(w, de.Value);
				}
				w.WriteEndObject();
			}
			else if (obj is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)obj) Write(w, item);
				w.WriteEndArray();
			}
			else if (obj is float || obj is double)
			{
				double d = Convert.ToDouble(obj, CultureInfo.InvariantCulture);
				// NaN and infinity become null here, since Utf8JsonWriter rejects them; MiniJSON's
				// own writer prints them as text.
				if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNullValue();
				else if (obj is float) w.WriteNumberValue((float)obj);
				else w.WriteNumberValue(d);
			}
			else if (obj is decimal) w.WriteNumberValue((decimal)obj);
			else if (obj is sbyte || obj is byte || obj is short || obj is ushort || obj is int || obj is uint || obj is long)
				w.WriteNumberValue(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
			else if (obj is ulong) w.WriteNumberValue((ulong)obj);
			else w.WriteStringValue(obj.ToString());
		}
	}
}

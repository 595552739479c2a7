// Stand-in for MiniJSON (Calvin Rien's JSON parser): the same types come back (Dictionary<string,object>,
// List<object>, long, double, bool, string, null); the parsing is System.Text.Json's.
// SimpleJSON and Facebook.MiniJSON: the namespaces only, which the app names and does not use.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>The value of the JSON text, or null when it is not JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		public static string Serialize(object obj) { return JsonSerializer.Serialize(Plain(obj)); }

		static object Plain(object obj)
		{
			if (obj is string || obj == null) return obj;
			if (obj is IDictionary d)
			{
				var result = new Dictionary<string, object>();
				foreach (DictionaryEntry entry in d) result[entry.Key.ToString()] = Plain(entry.Value);
				return result;
			}
			if (obj is IEnumerable list) return list.Cast<object>().Select(Plain).ToList();
			if (obj is char c) return c.ToString();
			if (obj.GetType().IsEnum) return (int)obj;
			return obj;
		}
	}
}

namespace SimpleJSON
{
	/// <summary>Marks the namespace; the app uses none of SimpleJSON's types.</summary>
	internal static class Namespace { }
}

namespace Facebook.MiniJSON
{
	/// <summary>Marks the namespace; the app uses none of its types.</summary>
	internal static class Namespace { }
}

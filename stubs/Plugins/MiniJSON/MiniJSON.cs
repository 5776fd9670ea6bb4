// Stand-in for the MiniJSON decoder (MJSON.MiniJSON): jsonDecode turns JSON text into Dictionary<string, object>,
// List<object>, string, long, double, bool or null; text that is not JSON gives null.
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MJSON
{
	public static class MiniJSON
	{
		public static object jsonDecode(string json)
		{
			if (json == null) return null;
			try { return Plain(JToken.Parse(json)); } catch (JsonException) { return null; }
		}
		static object Plain(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array: return t.Select(Plain).ToList();
				default: return ((JValue)t).Value;
			}
		}
	}
}

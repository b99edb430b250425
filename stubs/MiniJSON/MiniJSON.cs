// Stand-in for MiniJSON, the small JSON reader a Unity game carries among its scripts. It hands
// on to System.Text.Json: objects become Dictionary<string, object>, arrays List<object>,
// integers long, other numbers double.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Text that is no JSON gives null.
		public static object Deserialize(string json)
		{
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument document = JsonDocument.Parse(json)) {
					return toObject(document.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		private static object toObject(JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> dic = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject()) {
					dic[property.Name] = toObject(property.Value);
				}
				return dic;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray()) {
					list.Add(toObject(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long l;
				if (element.TryGetInt64(out l)) {
					return l;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}

// Stand-in for JSONObject, the small JSON reader for Unity that 003_AlnolixSocial parses the networks' answers
// with. It holds only the members 003 calls; the parsing itself is handed on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

public class JSONObject
{
	/// <summary>
	/// A string's text; a number's or a boolean's literal text ("12", "true"); null for null, objects and arrays.
	/// </summary>
	public string str;
	/// <summary>
	/// An array's items, or an object's values in field order; null for other kinds.
	/// </summary>
	public List<JSONObject> list;
	private List<string> keys;

	public JSONObject(string str) : this(str, -2, false, false) { }

	/// <summary>
	/// maxDepth and storeExcessLevels are taken for the call's form only; a non-strict parse allows trailing commas
	/// and comments. Text that isn't JSON throws.
	/// </summary>
	public JSONObject(string str, int maxDepth, bool storeExcessLevels, bool strict)
	{
		var options = new JsonDocumentOptions();
		if (!strict)
		{
			options.AllowTrailingCommas = true;
			options.CommentHandling = JsonCommentHandling.Skip;
		}
		using (var doc = JsonDocument.Parse(str, options))
		{
			Fill(doc.RootElement);
		}
	}

	private JSONObject(JsonElement element)
	{
		Fill(element);
	}

	private void Fill(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.String:
				str = element.GetString();
				break;
			case JsonValueKind.Number:
			case JsonValueKind.True:
			case JsonValueKind.False:
				str = element.GetRawText();
				break;
			case JsonValueKind.Array:
				list = new List<JSONObject>();
				foreach (var item in element.EnumerateArray())
					list.Add(new JSONObject(item));
				break;
			case JsonValueKind.Object:
				list = new List<JSONObject>();
				keys = new List<string>();
				foreach (var field in element.EnumerateObject())
				{
					keys.Add(field.Name);
					list.Add(new JSONObject(field.Value));
				}
				break;
		}
	}

	public bool HasField(string name)
	{
		return keys != null && keys.Contains(name);
	}

	/// <summary>
	/// The object's field of that name, or null when there is none.
	/// </summary>
	public JSONObject this[string name]
	{
		get
		{
			int index = keys == null ? -1 : keys.IndexOf(name);
			return index < 0 ? null : list[index];
		}
	}
}

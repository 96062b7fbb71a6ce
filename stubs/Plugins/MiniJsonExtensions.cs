// Stand-in for the MiniJSON extensions: JSON text to and from Hashtable/ArrayList (whole numbers as long, others as double), and typed value readers.
using System;
using System.Collections;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJsonExtensions
{
	static readonly JsonSerializerOptions sWriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	/// <summary>
	/// The JSON object in json as a Hashtable (objects as Hashtable, arrays as ArrayList, whole
	/// numbers as long, other numbers as double); null when the text is not a JSON object.
	/// </summary>
	public static Hashtable hashtableFromJson(this string json)
	{
		if (string.IsNullOrEmpty(json))
			return null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return toObject(doc.RootElement) as Hashtable;
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object toObject(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable t = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject())
					t[p.Name] = toObject(p.Value);
				return t;
			case JsonValueKind.Array:
				ArrayList a = new ArrayList();
				foreach (JsonElement i in e.EnumerateArray())
					a.Add(toObject(i));
				return a;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	public static string toJson(this Hashtable obj)
	{
		return JsonSerializer.Serialize(obj, sWriteOptions);
	}

	public static int intValue(this Hashtable t, string key)
	{
		return (int)t.longValue(key);
	}

	public static long longValue(this Hashtable t, string key)
	{
		object v = t[key];
		if (v is string)
		{
			double d;
			return double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : 0;
		}
		return v is IConvertible ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : 0;
	}

	public static float floatValue(this Hashtable t, string key)
	{
		object v = t[key];
		if (v is string)
		{
			float f;
			return float.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0;
		}
		return v is IConvertible ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : 0;
	}

	public static bool boolValue(this Hashtable t, string key)
	{
		object v = t[key];
		if (v is string)
		{
			bool b;
			return bool.TryParse((string)v, out b) ? b : intValue(t, key) != 0;
		}
		return v is IConvertible ? Convert.ToBoolean(v, CultureInfo.InvariantCulture) : false;
	}

	/// <summary>
	/// The value as text: strings as they are, objects and arrays as JSON, numbers in invariant
	/// form; null for a missing key.
	/// </summary>
	public static string stringValue(this Hashtable t, string key)
	{
		object v = t[key];
		if (v == null || v is string)
			return (string)v;
		if (v is Hashtable || v is ArrayList)
			return JsonSerializer.Serialize(v, sWriteOptions);
		return Convert.ToString(v, CultureInfo.InvariantCulture);
	}
}

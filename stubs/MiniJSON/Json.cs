// Stand-in for the MiniJSON library (MiniJSON.Json) the app uses, handing on to System.Text.Json, for running the app's scripts on this machine.
using System;
using System.Buffers;
using System.Collections;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Objects become Hashtable, arrays ArrayList, integers long, fractions double; bad input gives null.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				// JsonDocument.Parse here rejects JSON nested deeper than 64 levels; the exception
				// it throws ends in null through the catch below. MiniJSON's own recursive parser
				// sets no such depth limit.
				using (JsonDocument doc = JsonDocument.Parse(json))
					return ToObject(doc.RootElement);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			ArrayBufferWriter<byte> buffer = new ArrayBufferWriter<byte>();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(buffer))
				Write(writer, obj);
			return Encoding.UTF8.GetString(buffer.WrittenSpan);
		}

		private static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Hashtable table = new Hashtable();
					foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = ToObject(p.Value);
					return table;
				case JsonValueKind.Array:
					ArrayList list = new ArrayList();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		private static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null) w.WriteNullValue();
			else if (value is string) w.WriteStringValue((string)value);
			else if (value is bool) w.WriteBooleanValue((bool)value);
			else if (value is char) w.WriteStringValue(value.ToString());
			else if (value is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value) Write(w, item);
				w.WriteEndArray();
			}
			else if (value is float) w.WriteNumberValue((float)value);
			else if (value is double) w.WriteNumberValue((double)value);
			else if (value is decimal) w.WriteNumberValue((decimal)value);
			else if (value is ulong) w.WriteNumberValue((ulong)value);
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
				w.WriteNumberValue(Convert.ToInt64(value));
			// Anything else (enums included) is written as its text.
			else w.WriteStringValue(value.ToString());
		}
	}
}

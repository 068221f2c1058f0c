// JSON text for the game's records and tables (Newtonsoft.Json underneath; [JsonFx.Json.JsonIgnore] members are left out).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public static class JsonWrapper
{
	/// <summary>
	/// Leaves out members marked [JsonFx.Json.JsonIgnore], as the game's data classes expect.
	/// </summary>
	private class IgnoreResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			if(member.IsDefined(typeof(JsonFx.Json.JsonIgnoreAttribute), true))
			{
				property.Ignored = true;
			}
			return property;
		}
	}

	/// <summary>
	/// Untyped values (Hashtables, their entries, object fields) come back as plain strings, numbers, bools,
	/// Dictionary&lt;string, object&gt; and object[] rather than JSON tokens.
	/// </summary>
	private class PlainObjectConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object) || objectType == typeof(Hashtable);
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			object value = ToPlain(JToken.Load(reader));
			if(objectType != typeof(Hashtable))
			{
				return value;
			}
			Dictionary<string, object> fields = value as Dictionary<string, object>;
			return null != fields ? new Hashtable(fields) : null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		private static object ToPlain(JToken token)
		{
			switch(token.Type)
			{
			case JTokenType.Object:
				Dictionary<string, object> table = new Dictionary<string, object>();
				foreach(JProperty p in ((JObject)token).Properties())
				{
					table[p.Name] = ToPlain(p.Value);
				}
				return table;
			case JTokenType.Array:
				List<object> items = new List<object>();
				foreach(JToken item in (JArray)token)
				{
					items.Add(ToPlain(item));
				}
				return items.ToArray();
			case JTokenType.Integer:
				long l = token.Value<long>();
				return (l >= int.MinValue && l <= int.MaxValue) ? (object)(int)l : l;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return ((JValue)token).Value;
			}
		}
	}

	private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
	{
		ContractResolver = new IgnoreResolver(),
		Converters = new List<JsonConverter> { new PlainObjectConverter() },
		ObjectCreationHandling = ObjectCreationHandling.Replace,
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		DateParseHandling = DateParseHandling.None,
	};

	public static string Serialize(object value)
	{
		return JsonConvert.SerializeObject(value, s_Settings);
	}

	public static string Serialize<T>(T value)
	{
		return JsonConvert.SerializeObject(value, typeof(T), s_Settings);
	}

	/// <summary>
	/// The value read from json; default(T) for null or empty text. Malformed text throws.
	/// </summary>
	public static T Deserialize<T>(string json)
	{
		if(string.IsNullOrEmpty(json))
		{
			return default(T);
		}
		return JsonConvert.DeserializeObject<T>(json, s_Settings);
	}

	/// <summary>
	/// True when text is a JSON object or array.
	/// </summary>
	public static bool IsJson(string text)
	{
		if(string.IsNullOrEmpty(text))
		{
			return false;
		}
		text = text.Trim();
		if(!((text.StartsWith("{") && text.EndsWith("}")) || (text.StartsWith("[") && text.EndsWith("]"))))
		{
			return false;
		}
		try
		{
			JToken.Parse(text);
			return true;
		}
		catch(JsonReaderException)
		{
			return false;
		}
	}
}

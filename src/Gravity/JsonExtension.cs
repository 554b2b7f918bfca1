using Newtonsoft.Json;

namespace Gravity
{
	/// <summary>
	/// Json.NET shortcuts.
	/// </summary>
	public static class JsonExtension
	{
		public static string ToJson(this object obj, Formatting formatting = Formatting.None, params JsonConverter[] converters)
		{
			return JsonConvert.SerializeObject(obj, formatting, converters);
		}

		public static T FromJson<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		/// <summary>
		/// Writes "$type" wherever a value's type differs from the declared one (e.g. an object field),
		/// so a reader can rebuild it.
		/// </summary>
		public static string ToJsonWithTypeName(object obj)
		{
			var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
			return JsonConvert.SerializeObject(obj, settings);
		}

		/// <summary>
		/// Deep copy through JSON: only what serializes is copied.
		/// </summary>
		public static T Clone<T>(this T obj)
		{
			return obj.ToJson().FromJson<T>();
		}
	}
}

/*
 * Json.NET converters for incoming data: one picks the concrete AsteriskEvent subtype named by a
 * Type property, the other builds a TimeSpan from component fields. Both are used for reading.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using static System.TimeSpan;

namespace IxtaVia.Client.Base
{
	public class AsteriskEventConverter : JsonConverter
	{
		private readonly JsonSerializerSettings _settings;
		private const string nameSpace = "AsteriskService.Services.DTO";

		public AsteriskEventConverter(JsonSerializerSettings settings)
		{
			_settings = settings;
		}

		/// <summary>
		/// Matching only the base type means the nested deserialize into the concrete type does not
		/// re-enter this converter.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(global::AsteriskService.Services.DTO.Events.AsteriskEvent);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var jObject = JObject.Load(reader);
			Type eventType = GetType(jObject["Type"].ToString());
			return JsonConvert.DeserializeObject(jObject.ToString(), eventType, _settings);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Tries the type by name in the assembly named after the namespace, then scans loaded
		/// assemblies for a matching simple name under that namespace; First throws when none
		/// matches.
		/// </summary>
		private Type GetType(string typeStr)
		{
			var type = Type.GetType($"AsteriskService.Services.DTO.Events.{typeStr}, {nameSpace}");
			return type ?? AppDomain.CurrentDomain.GetAssemblies()
					  .SelectMany(x => x.GetTypes())
				   .Where(w => w.FullName.StartsWith(nameSpace) && w.Name == typeStr)
				   .First();
		}
	}
	public class TimeSpanConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(TimeSpan);
		}

		/// <summary>
		/// Expects integer Days, Hours, Minutes, Seconds and Milliseconds, so 1, 2, 3, 4 and 5 give
		/// 1.02:03:04.005.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var jObject = JToken.ReadFrom(reader);
			var days = (int)jObject["Days"];
			var hours = (int)jObject["Hours"];
			var minutes = (int)jObject["Minutes"];
			var seconds = (int)jObject["Seconds"];
			var milliseconds = (int)jObject["Milliseconds"];
			return new TimeSpan(days, hours, minutes, seconds, milliseconds);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
	}
}

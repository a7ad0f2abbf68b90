/*
 * Reads JSON declared as CommunicatorEvent as the concrete type named by its "Type" property,
 * which must be present. ReadJson resolves that name and then deserializes the same JSON again
 * with the constructor's settings. CanConvert matches only the exact base type, so this second
 * pass into a subtype does not re-enter the converter.
 */
using Communicator.Services.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace IxtaVia.Client.Base
{
    public class CommunicatorEventConverter : JsonConverter
    {
        private readonly JsonSerializerSettings _settings;
        private const string nameSpace = "Communicator.Services.DTO";

        public CommunicatorEventConverter(JsonSerializerSettings settings)
        {
            _settings = settings;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(CommunicatorEvent);
        }

        public override Object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);

            var type = GetType(jsonObject["Type"].ToString());

            return JsonConvert.DeserializeObject(jsonObject.ToString(), type, _settings);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// First tries "Communicator.Services.DTO.Foo, Communicator.Services.DTO", then scans the
        /// loaded assemblies; First throws if no type matches.
        /// </summary>
        private Type GetType(string typeStr)
        {
            var type = Type.GetType(String.Concat(nameSpace, ".", typeStr, ", ", nameSpace));
            return type ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).Where(w => w.FullName.StartsWith(nameSpace) && w.Name == typeStr).First();
        }
    }
}

/*
 * Defines two parallel root classes for exchange events. Each stamps Type with the runtime class
 * name when it is built, and gives WCF, through its KnownType method, every concrete subclass
 * found in its own assembly. EventTypes does the shared work: the subclass scan, and a readable
 * dump of every public property except Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AsteriskService.Services.DTO.Events
{
    /// <summary>
    /// An event of the exchange for one company. Type is the name of the event class, which the
    /// websocket converters read to choose the class; WCF callbacks know every derived event.
    /// </summary>
    [DataContract]
    [KnownType(nameof(KnownTypes))]
    public class AsteriskEvent
    {
        public AsteriskEvent()
        {
            // GetType returns the most derived class, so a new QueueJoinEvent gets Type
            // "QueueJoinEvent", not "AsteriskEvent".
            Type = GetType().Name;
        }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        /// <summary>
        /// The KnownType attribute names this method, so the serializer calls it to learn the
        /// derived types; such a method has to be static.
        /// </summary>
        private static IEnumerable<Type> KnownTypes()
        {
            return EventTypes.Of(typeof(AsteriskEvent));
        }

        public override string ToString()
        {
            return EventTypes.Describe(this);
        }
    }

    [DataContract]
    [KnownType(nameof(KnownTypes))]
    public class AsteriskEventV2
    {
        public AsteriskEventV2()
        {
            Type = GetType().Name;
        }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        private static IEnumerable<Type> KnownTypes()
        {
            return EventTypes.Of(typeof(AsteriskEventV2));
        }

        public override string ToString()
        {
            return EventTypes.Describe(this);
        }
    }

    internal static class EventTypes
    {
        internal static IEnumerable<Type> Of(Type baseType)
        {
            // IsSubclassOf also matches indirect subclasses, such as CallEvent through
            // ExtensionEvent. Abstract classes such as ChannelEvent are left out, and only the
            // base class's own assembly is searched.
            return baseType.Assembly.GetTypes().Where(t => t.IsSubclassOf(baseType) && !t.IsAbstract);
        }

        internal static string Describe(object e)
        {
            // Gives, for example, "CfwdOnEvent: Value=…, Extension=…, CompanyID=…" in whatever
            // order reflection returns the properties. A null value prints as nothing after the
            // equals sign.
            return e.GetType().Name + ": " + string.Join(", ", e.GetType().GetProperties()
                .Where(p => p.Name != "Type")
                .Select(p => p.Name + "=" + p.GetValue(e)));
        }
    }
}

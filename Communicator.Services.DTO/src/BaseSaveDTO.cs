using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>
    /// A record the client saves or removes through the one Save/Remove operation. ID 0 is a new
    /// record; a set Tombstone marks the record deleted when it is saved. Every derived DTO is a
    /// known type, so a list of mixed records crosses the wire.
    /// </summary>
    [DataContract]
    [KnownType(nameof(KnownTypes))]
    public class BaseSaveDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime? Tombstone { get; set; }

        private static IEnumerable<Type> KnownTypes()
        {
            return typeof(BaseSaveDTO).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseSaveDTO)) && !t.IsAbstract);
        }
    }
}

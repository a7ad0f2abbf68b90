/*
 * Both device-name lists start null and are only filled through their public setters after
 * construction.
 */
using System.Collections.Generic;
using Models;

namespace ViewModels.Messages
{

    public class SoftphoneGetPropertiesMessage
    {
        public SoftphoneGetPropertiesMessage()
        {
        }

        public IList<string> AllSpeakers { get; set; }
        public IList<string> AllMicrophones { get; set; }
    }
}

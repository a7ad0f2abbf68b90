using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Communicator.Services.DTO
{
    /// <summary>
    /// An SMS or e-mail text with tags; EmployeeID null shares it with the company, or with the
    /// employees of Locations when there are any.
    /// </summary>
    [DataContract]
    public class MessageTemplate : BaseSaveDTO
    {
        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public List<MessageTemplateLocation> Locations { get; set; } = new List<MessageTemplateLocation>();
    }

    [DataContract]
    public class MessageTemplateLocation : BaseSaveDTO
    {
        [DataMember]
        public int MessageTemplateID { get; set; }

        [DataMember]
        public int LocationID { get; set; }
    }

    /// <summary>One sent SMS; the SMS of one send to many recipients share a BatchID.</summary>
    [DataContract]
    public class SMSBatch
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Guid? BatchID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string To { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime? SentTime { get; set; }
    }

    /// <summary>A message the switchboard left for an employee.</summary>
    [DataContract]
    public class MessageLog
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string To { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime Time { get; set; }
    }

    /// <summary>A call record of the exchange: Src called Dst; Status is the disposition ("ANSWERED", "NO ANSWER", ...).</summary>
    [DataContract]
    public class CDR
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int CompanyID { get; set; }

        [DataMember]
        public string Src { get; set; }

        [DataMember]
        public string SrcName { get; set; }

        [DataMember]
        public string Dst { get; set; }

        [DataMember]
        public string DstName { get; set; }

        [DataMember]
        public DateTime? Starttime { get; set; }

        [DataMember]
        public DateTime? Endtime { get; set; }

        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public string Status { get; set; }
    }

    /// <summary>The number of calls of Extension.</summary>
    [DataContract]
    public class CDRCalls
    {
        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public int Calls { get; set; }
    }

    public enum CalendarEventStatus
    {
        Free,
        Tentative,
        Busy,
        OutOfOffice,
        Public
    }

    [DataContract]
    public class CalendarEvent
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public int EmployeeID { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string BodyText { get; set; }

        [DataMember]
        public CalendarEventStatus EventStatus { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }
    }

    /// <summary>An event of the communicator service as its websocket sends it; Type names the event class.</summary>
    [DataContract]
    public class CommunicatorEvent
    {
        public CommunicatorEvent()
        {
            Type = GetType().Name;
        }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int CompanyID { get; set; }
    }
}

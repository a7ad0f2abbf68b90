using System.Collections.Generic;

namespace Models
{
    /// <summary>A sent SMS; a batch entry holds the SMSes of one batch in SMSDetails.</summary>
    public class SmsLog : ModelBase<Communicator.Services.DTO.SMSBatch>
    {
        public SmsLog(Communicator.Services.DTO.SMSBatch dto, IDataContext dataContext) : base(dto, dataContext)
        {
        }

        public System.DateTime? SentTime => DTO.SentTime;

        public bool IsBatchSMS { get; set; }

        public List<SmsLog> SMSDetails { get; } = new List<SmsLog>();
    }
}

using ResellerSystem.Contracts.Enums;
using System;

namespace ResellerSystem.Contracts.DTOs
{
    /// <summary>A mobile subscription a reseller runs for a company, and the employee who has it.</summary>
    public class ResellerMobileDTO
    {
        public int Id { get; set; }

        public int CompanyId { get; set; }

        public int? EmployeeId { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public MobileStatus Status { get; set; }

        /// <summary>When the subscription ends (or ended); null while it runs.</summary>
        public DateTime? Closed { get; set; }
    }
}

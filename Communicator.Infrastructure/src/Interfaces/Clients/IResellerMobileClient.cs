/*
 * Contract for fetching an operator and company's reseller mobiles, with errors reported inside
 * the returned ResponseDTO.
 */
using CommonDTO;
using ResellerSystem.Contracts.DTOs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Communicator.Infrastructure.Interfaces.Clients
{
    public interface IResellerMobileClient
    {
        Task<ResponseDTO<List<ResellerMobileDTO>>> GetResellerMobiles(int wlOperatorId, int companyId);
    }
}

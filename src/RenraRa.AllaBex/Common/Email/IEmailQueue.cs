/*
 * Declares sending an email request and returning a boolean result.
 */
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.Email
{
    public interface IEmailQueue
    {
        Task<bool> Send(EmailRequest emailRequest);
    }
}

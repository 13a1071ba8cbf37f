/*
 * Declares emailing the log together with a given message.
 */
using System.Threading.Tasks;

namespace ObriMex.Services
{
    public interface ISupportService
    {
        Task EmailLogAsync(string msg);
    }
}

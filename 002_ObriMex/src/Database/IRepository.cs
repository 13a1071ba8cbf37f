/*
 * Declares async list, insert, update and delete for one stored type, which needs a parameterless
 * constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObriMex.Database
{
    public interface IRepository<T> where T : new()
    {
        Task<List<T>> GetDataListAsync();

        Task<int> InsertData(T data);

        Task<int> UpdateData(T data);

        Task<int> DeleteData(T data);
    }
}

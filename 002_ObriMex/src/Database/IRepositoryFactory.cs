/*
 * Declares creating a repository for any type with a parameterless constructor.
 */
namespace ObriMex.Database
{
    public interface IRepositoryFactory
    {
        IRepository<T> Create<T>() where T : new();
    }
}

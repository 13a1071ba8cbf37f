using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Essentials;

namespace ObriMex.Database
{
    /// <summary>
    /// Every repository shares one SQLite file in the app data folder; a table is created the first
    /// time a repository for its type is made. ThemeResourceModel and ThemeStyleModel share the
    /// table "Theme", so each adds its own columns and readers filter the rows they need.
    /// </summary>
    public class SqliteRepositoryFactory : IRepositoryFactory
    {
        private const string DatabaseFileName = "obrimex.db3";

        private static readonly object Locker = new object();
        private static SQLiteAsyncConnection _connection;
        private static string _connectionPath;

        public IRepository<T> Create<T>() where T : new()
        {
            var connection = GetConnection();
            connection.GetConnection().CreateTable<T>();
            return new SqliteRepository<T>(connection);
        }

        private static SQLiteAsyncConnection GetConnection()
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, DatabaseFileName);
            lock (Locker)
            {
                if (_connection == null || _connectionPath != path)
                {
                    Directory.CreateDirectory(FileSystem.AppDataDirectory);
                    _connection = new SQLiteAsyncConnection(path);
                    _connectionPath = path;
                }

                return _connection;
            }
        }

        private class SqliteRepository<T> : IRepository<T> where T : new()
        {
            private readonly SQLiteAsyncConnection _connection;

            public SqliteRepository(SQLiteAsyncConnection connection)
            {
                _connection = connection;
            }

            public Task<List<T>> GetDataListAsync()
            {
                return _connection.Table<T>().ToListAsync();
            }

            public Task<int> InsertData(T data)
            {
                return _connection.InsertAsync(data);
            }

            public Task<int> UpdateData(T data)
            {
                return _connection.UpdateAsync(data);
            }

            public Task<int> DeleteData(T data)
            {
                return _connection.DeleteAsync(data);
            }
        }
    }
}

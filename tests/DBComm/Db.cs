using System;
using DBComm;
using Xunit;

namespace Tests.DBComm
{
    /// <summary>Connection to the test database through the SQL Server stand-in (BACKEND_TEST_CNX).</summary>
    static class Db
    {
        public static readonly string Cnx = Environment.GetEnvironmentVariable("BACKEND_TEST_CNX")
            ?? "Initial Catalog=backend;Data Source=127.0.0.1,14330;user id=backend;password=backend;";

        static readonly Random rnd = new Random();

        public static T Open<T>() where T : CommonDB, new()
        {
            T db = new T();
            db.ConnexionStringBuild(Cnx);
            return db;
        }

        /// <summary>A parent key no other test uses, for the List...With... filters.</summary>
        public static int NewKey()
        {
            lock (rnd) return rnd.Next(1000000, int.MaxValue);
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection { }
}

using System;
using System.Data.SqlClient;
using DBComm;
using Xunit;

namespace Tests.SqlServer
{
    /// <summary>What DBComm relies on from the database behind the SQL Server stand-in (stubs/SqlServer).</summary>
    public class StandInTests
    {
        static readonly string Cnx = (Environment.GetEnvironmentVariable("BACKEND_TEST_CNX")
            ?? "Initial Catalog=backend;Data Source=127.0.0.1,14330;user id=backend;password=backend;") + ";Connect Timeout=10;";

        static void CreateTest(string name)
        {
            DBTest db = new DBTest();
            db.ConnexionStringBuild(Cnx);
            int id = 0, version = 1; string lang = "C#"; DateTime date = new DateTime(2024, 1, 2);
            db.Create(ref id, ref name, ref date, ref version, ref lang);
            Assert.True(id > 0);
        }

        [Fact]
        public void MariaDbErrorReachesTheCallerWithItsMessage()
        {
            SqlException e = Assert.Throws<SqlException>(() => CreateTest(null));
            Assert.Contains("'name' cannot be null", e.Message);
        }

        [Fact]
        public void CallerIsServedWhileAnotherConnectionIsOpen()
        {
            using (SqlConnection held = new SqlConnection(Cnx + "Pooling=false;"))
            {
                held.Open();
                CreateTest("while another is open");
                Assert.Equal(System.Data.ConnectionState.Open, held.State);
            }
        }
    }
}

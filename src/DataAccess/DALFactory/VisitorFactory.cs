using System;
using Garlebex.DataAccess.IDAL;

namespace Garlebex.DataAccess.DALFactory
{
    /// <summary>
    /// Builds the data visitors on the connection string of the setting GARLEBEX_AMDB.
    /// </summary>
    public static class VisitorFactory
    {
        /// <summary>
        /// The connection string used when GARLEBEX_AMDB is not set: the server that db/start.sh starts.
        /// </summary>
        public const string DefaultConnectionString = "Server=127.0.0.1;Port=3307;Database=garlebexamdb;User ID=garlebex;Password=garlebex";

        public static IComDataVisitor CreateComDataVisitor()
        {
            string connectionString = Environment.GetEnvironmentVariable("GARLEBEX_AMDB");
            return new ComDataVisitor(string.IsNullOrEmpty(connectionString) ? DefaultConnectionString : connectionString);
        }
    }
}

// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which NuGet does not serve here: the
// Database members that DorraTia calls, doing real ADO.NET work through System.Data.SqlClient on
// the default connection that the running program's config file names.
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>The database of the default connection: the connection string named by
        /// dataConfiguration's defaultDatabase, else the last one in the config file (Mono's machine.config adds LocalSqlServer first).</summary>
        public static Database CreateDatabase()
        {
            var section = ConfigurationManager.GetSection("dataConfiguration") as DatabaseSettings;
            string name = section == null ? null : section.DefaultDatabase;
            ConnectionStringSettings settings = string.IsNullOrEmpty(name)
                ? ConfigurationManager.ConnectionStrings[ConfigurationManager.ConnectionStrings.Count - 1]
                : ConfigurationManager.ConnectionStrings[name];
            return new Database(settings.ConnectionString);
        }
    }

    /// <summary>The dataConfiguration section: defaultDatabase names the connection string.</summary>
    public class DatabaseSettings : ConfigurationSection
    {
        [ConfigurationProperty("defaultDatabase")]
        public string DefaultDatabase { get { return (string)this["defaultDatabase"]; } }
    }

    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return new SqlCommand(query) { CommandType = CommandType.Text };
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return new SqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, 0, ParameterDirection.Input, value);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, size, ParameterDirection.Output, System.DBNull.Value);
        }

        private static void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = direction;
            parameter.Value = value ?? System.DBNull.Value;
            if (size > 0) parameter.Size = size;
            command.Parameters.Add(parameter);
        }

        /// <summary>The reader owns its connection: closing the reader closes it.</summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            command.Connection = new SqlConnection(connectionString);
            command.Connection.Open();
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                command.Connection = connection;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                command.Connection = connection;
                var dataSet = new DataSet();
                new SqlDataAdapter((SqlCommand)command).Fill(dataSet);
                return dataSet;
            }
        }
    }
}

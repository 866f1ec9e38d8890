// Stand-in for System.Data.OracleClient: there is no Oracle client or server here, so these
// classes hold only the members EJGenSettle calls and hand them on to Npgsql, against the
// PostgreSQL database that stands in for Oracle (stubs/setup-db.sh).
using System.Data.Common;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OracleClient
{
    /// <summary>
    /// Only two of the Oracle provider's type names exist here, and Add maps them to PostgreSQL
    /// Numeric and Varchar.
    /// </summary>
    public enum OracleType { Number, VarChar }

    public class OracleConnection
    {
        internal readonly NpgsqlConnection Npgsql;

        /// <summary>Takes "Data Source=host:port/database; User Id=...; Password=...;".</summary>
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // The Data Source must read host:port/database. A TNS alias or a name without a port,
            // both of which the Oracle provider accepts, fails here at the index or at int.Parse.
            string[] source = oracle["Data Source"].ToString().Split(':', '/');
            NpgsqlConnectionStringBuilder npgsql = new NpgsqlConnectionStringBuilder
            {
                Host = source[0],
                Port = int.Parse(source[1]),
                Database = source[2],
                Username = oracle["User Id"].ToString(),
                Password = oracle["Password"].ToString()
            };
            Npgsql = new NpgsqlConnection(npgsql.ConnectionString);
        }

        public void Open() { Npgsql.Open(); }
        public void Close() { Npgsql.Close(); }
    }

    public class OracleCommand
    {
        internal readonly NpgsqlCommand Npgsql = new NpgsqlCommand();
        private OracleConnection connection;

        public OracleCommand()
        {
            Parameters = new OracleParameterCollection(Npgsql.Parameters);
        }

        public OracleConnection Connection
        {
            get { return connection; }
            set { connection = value; Npgsql.Connection = value.Npgsql; }
        }
        public CommandType CommandType { get { return Npgsql.CommandType; } set { Npgsql.CommandType = value; } }
        public string CommandText { get { return Npgsql.CommandText; } set { Npgsql.CommandText = value; } }
        public OracleParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery() { return Npgsql.ExecuteNonQuery(); }
    }

    public class OracleParameterCollection
    {
        private readonly NpgsqlParameterCollection npgsql;

        internal OracleParameterCollection(NpgsqlParameterCollection parameters) { npgsql = parameters; }

        public OracleParameter Add(string name, OracleType type)
        {
            return Add(name, type, 0);
        }

        public OracleParameter Add(string name, OracleType type, int size)
        {
            return new OracleParameter(npgsql.Add(name, type == OracleType.Number ? NpgsqlDbType.Numeric : NpgsqlDbType.Varchar, size));
        }

        public OracleParameter this[string name]
        {
            get { return new OracleParameter(npgsql[name]); }
        }
    }

    public class OracleParameter
    {
        private readonly NpgsqlParameter npgsql;

        internal OracleParameter(NpgsqlParameter parameter) { npgsql = parameter; }

        public ParameterDirection Direction { get { return npgsql.Direction; } set { npgsql.Direction = value; } }

        /// <summary>A Number takes a numeric string, as the provider converts it.</summary>
        public object Value
        {
            get { return npgsql.Value; }
            set { npgsql.Value = npgsql.NpgsqlDbType == NpgsqlDbType.Numeric && value is string ? decimal.Parse((string)value, CultureInfo.InvariantCulture) : value; }
        }
    }

    public class OracleDataAdapter
    {
        private readonly OracleCommand command;

        public OracleDataAdapter(OracleCommand selectCommand) { command = selectCommand; }

        /// <summary>Opens and closes the connection itself.</summary>
        public int Fill(DataTable dataTable)
        {
            return new NpgsqlDataAdapter(command.Npgsql).Fill(dataTable);
        }
    }
}

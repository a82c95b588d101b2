// Stand-in for System.Data.SqlClient: SQL Server can't be had on these machines, so these classes
// keep the names and members that Statistics.cs calls and hand its SQL, unchanged but for the
// batch separator, on to PostgreSQL through Npgsql. The T-SQL functions it uses are in tsql.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal NpgsqlConnection Npgsql;

        public SqlConnection(string connectionString)
        {
            Npgsql = new NpgsqlConnection(connectionString);
        }

        public void Open()
        {
            Npgsql.Open();
        }

        public void Close()
        {
            Npgsql.Close();
        }

        public SqlTransaction BeginTransaction()
        {
            return new SqlTransaction(Npgsql.BeginTransaction());
        }
    }

    /// <summary>
    /// Every command on the open connection runs inside it; closing the connection uncommitted rolls it back.
    /// </summary>
    public class SqlTransaction
    {
        NpgsqlTransaction Npgsql;

        internal SqlTransaction(NpgsqlTransaction transaction)
        {
            Npgsql = transaction;
        }

        public void Commit()
        {
            Npgsql.Commit();
        }
    }

    public class SqlParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }

        // The type is not passed on: Npgsql takes it from the value, and a string goes untyped.
        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
        }
    }

    public class SqlParameterCollection
    {
        internal List<SqlParameter> List = new List<SqlParameter>();

        public SqlParameter this[string parameterName]
        {
            get { return List.Find(p => p.ParameterName == parameterName); }
        }

        public void Clear()
        {
            List.Clear();
        }

        public SqlParameter Add(SqlParameter value)
        {
            List.Add(value);
            return value;
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, SqlDbType.Variant);
            parameter.Value = value;
            return Add(parameter);
        }
    }

    public class SqlCommand
    {
        public string CommandText { get; set; }
        public int CommandTimeout { get; set; } = 30;
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqlParameterCollection Parameters { get; } = new SqlParameterCollection();

        internal SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>
        /// The PostgreSQL command for the text and parameters this command holds now.
        /// </summary>
        internal NpgsqlCommand ToNpgsql()
        {
            // A T-SQL batch may start its next statement on a new line; PostgreSQL needs a semicolon.
            string text = Regex.Replace(CommandText, @"\r?\n(?=\s*(update|insert|delete)\s)", ";\n", RegexOptions.IgnoreCase);
            NpgsqlCommand command = new NpgsqlCommand(text, Connection.Npgsql);
            command.CommandTimeout = CommandTimeout;
            foreach (SqlParameter parameter in Parameters.List)
            {
                NpgsqlParameter npgsqlParameter = new NpgsqlParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value);
                // Untyped, so that the server converts the string to the column's type as SQL Server does.
                if (parameter.Value is string) npgsqlParameter.NpgsqlDbType = NpgsqlDbType.Unknown;
                command.Parameters.Add(npgsqlParameter);
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand command = ToNpgsql())
            {
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Each call builds and disposes its own NpgsqlCommand, so nothing is held here.
        }
    }

    public class SqlDataAdapter
    {
        public SqlCommand SelectCommand { get; set; }
        internal SqlCommandBuilder Builder;

        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
        {
            SelectCommand = new SqlCommand(selectCommandText, selectConnection);
        }

        /// <summary>
        /// Runs whatever SelectCommand holds now; a statement that returns no rows fills nothing.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            using (NpgsqlCommand command = SelectCommand.ToNpgsql())
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
                return adapter.Fill(dataTable);
            }
        }

        /// <summary>
        /// Writes the table's changes with the commands a builder derives from the current select.
        /// </summary>
        public int Update(DataTable dataTable)
        {
            using (NpgsqlCommand command = SelectCommand.ToNpgsql())
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            using (NpgsqlCommandBuilder builder = Builder == null ? null : new NpgsqlCommandBuilder(adapter))
            {
                return adapter.Update(dataTable);
            }
        }
    }

    public class SqlCommandBuilder
    {
        public SqlCommandBuilder(SqlDataAdapter adapter)
        {
            adapter.Builder = this;
        }
    }
}

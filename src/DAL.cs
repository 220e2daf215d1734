/*
 * Runs a stored procedure against the database named by the "OTPConnection" connection string,
 * taking the provider from that entry's provider name. CreateCommand builds the connection and
 * command, adds each Hashtable entry as a parameter, opens the connection and hands both back. The
 * two public methods then run it and dispose both: one returns a scalar as an int, the other
 * discards any result.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace OTP_Trigger
{
    /// <summary>
    /// Runs stored procedures on the database that Web.config's connection string names, with
    /// each Hashtable entry as a parameter.
    /// </summary>
    public class DAL
    {
        /// <summary>
        /// Each call builds a new connection; the caller owns the returned command and its open
        /// connection and must dispose both.
        /// </summary>
        private static DbCommand CreateCommand(string procedure, Hashtable parameters)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["OTPConnection"];
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            DbCommand command = connection.CreateCommand();
            command.CommandText = procedure;
            command.CommandType = CommandType.StoredProcedure;
            // An empty Hashtable adds no parameters. Each key is used verbatim as the parameter
            // name, and the provider infers the type from the value.
            foreach (DictionaryEntry entry in parameters)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = entry.Key.ToString();
                parameter.Value = entry.Value;
                command.Parameters.Add(parameter);
            }
            // The connection is opened here, so callers can execute straight away.
            connection.Open();
            return command;
        }

        /// <summary>
        /// Returns the first column of the first row, the id that the procedure selects.
        /// </summary>
        public int execute_sprc_with_return(string procedure, Hashtable parameters)
        {
            using (DbCommand command = CreateCommand(procedure, parameters))
            using (command.Connection)
            {
                // ExecuteScalar gives null when no row comes back, and Convert.ToInt32 turns that
                // null into 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        public void execute_sprc(string procedure, Hashtable parameters)
        {
            using (DbCommand command = CreateCommand(procedure, parameters))
            using (command.Connection)
            {
                command.ExecuteNonQuery();
            }
        }
    }
}

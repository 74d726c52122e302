/*
 * Wraps one SqlClient connection per instance and runs queries passed in as plain text. The
 * constructor reads the connection string from an XML profile and writes it back, so a missing
 * entry is stored with its default. ExecuteQuery and GetRecordset open the connection on first
 * use, and a failed command closes and discards it so the next call reconnects. Errors are logged,
 * not thrown, and connection strings are logged with the password removed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using log4net;
using AMS.Profile;

namespace PelvoriaBACnetServerClasses
{
    class DatabaseHelper
    {
        static readonly ILog logger = LogManager.GetLogger(typeof(DatabaseHelper));
        
        private string databaseConnectString;
        private SqlConnection connection;

        

        public DatabaseHelper()
        {
            Xml conf = new Xml();
            databaseConnectString = conf.GetValue("PELVORIA Gateway", "Database Connection String", "Data Source=localhost;Initial Catalog=PELVORIA;user id=PELVORIAUser;password=<password>");
            conf.SetValue("PELVORIA Gateway", "Database Connection String", databaseConnectString);
            connection = null;
        }

        /// <summary>
        /// Drops the Password entry before logging; if the string cannot be parsed, an empty string
        /// is logged instead of the raw text.
        /// </summary>
        private string GetLoggableConnectString()
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(databaseConnectString);
                builder.Remove("Password");
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// connection is assigned before Open, so after a failed Open it is non-null but closed,
        /// and the next command fails inside its own try block.
        /// </summary>
        public int Connect()
        {
            logger.Info("Opening Database " + GetLoggableConnectString());
            try
            {
                connection = new SqlConnection(databaseConnectString);
                connection.Open();
                return 0;
            }
            catch (Exception e)
            {
                logger.Error("Unable to open database : " + GetLoggableConnectString() + " : Error = " + e.Message);
                return -1;
            }
        }

        public int Disconnect()
        {
            try
            {
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
                return 0;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return -1;
            }
        }

        public void ExecuteQuery(string query)
        {
            ExecuteQuery(query, null);
        }

        public void ExecuteQuery(string query, SqlTransaction transaction)
        {
            // Connect's result is not checked; a failed open shows up as the command's exception
            // below.
            if (connection == null)
            {
                Connect();
            }
            logger.Debug("Executing Query " + query);
            try
            {
                SqlCommand command = new SqlCommand(query, connection);
                command.Transaction = transaction;
                command.CommandText = query;
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                logger.Error("Query Failed; " + query + " ; Error = " + ex.Message);
                // Closing and nulling the connection after a failure makes the next call open a
                // fresh one.
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            
        }

        public SqlDataReader GetRecordset(string query)
        {
            return GetRecordset(query, null);
        }

        /// <summary>
        /// Returns an open reader, or null on failure. The caller must close the reader before
        /// issuing another command on this helper, because SqlClient allows one open reader per
        /// connection unless multiple active result sets are enabled.
        /// </summary>
        public SqlDataReader GetRecordset(string query, SqlTransaction transaction)
        {
            if (connection == null)
            {
                Connect();
            }
            logger.Debug("Getting recordset :- Query = " + query);
            try
            {
                SqlCommand cmd = new SqlCommand(query, connection);
                cmd.Transaction = transaction;
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                logger.Error("Query Failed; " + query + " ; Error = " + ex.Message);
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
                return null;
            }
        
        }

        /// <summary>
        /// Returns true for a connection that is already open; otherwise it reconnects once and
        /// checks again. A failed Connect leaves a closed connection and gives false, and an
        /// exception, such as from a null connection, is logged and also gives false.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    return true;
                }
                else
                {
                    Disconnect();
                    Connect();
                    if (connection.State == ConnectionState.Open)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Database connection error : " + ex.Message);
            }
            return false;
        }

    }
}

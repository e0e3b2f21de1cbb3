/*
 * Finds a Jet database file through an appSettings path or a registry value, opens it over OLE DB,
 * and reads the process database connection string and the log folder from it. A second group of
 * static helpers takes a user-supplied connection string and rewrites its credential keywords with
 * DbConnectionStringBuilder. It then builds an OLE DB or ODBC connection and reads table or column
 * schemas, optionally while impersonating the request's Windows identity. MdbFile feeds both
 * GetConnection and GetConfigurationConnectionString. CreateConnection returns an unopened
 * connection, which GetTables and GetColumnsForTable open themselves.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.Configuration;
using System.Data.OleDb;
using Microsoft.Win32;
using System.Data.Odbc;

namespace SYRALIX.App_Code
{
    public class OPCProjectConfig
    {
        /// <summary>
        /// Cache for RemovePersistPassword; null means the setting has not been read yet.
        /// </summary>
        static bool? _RemovePersistPassword = null;
        /// <summary>
        /// True unless the DBTablesConnectionsRemovePersistPassword appSetting equals "false" in
        /// any letter case, so a missing, empty or other value such as "no" gives true. The value
        /// is read once and cached, so a later config edit takes effect only after the application
        /// domain restarts.
        /// </summary>
        static protected bool RemovePersistPassword
        {
            get
            {
                if (!OPCProjectConfig._RemovePersistPassword.HasValue)
                {
                    string sVale = WebConfigurationManager.AppSettings["DBTablesConnectionsRemovePersistPassword"];

                    if (!string.IsNullOrEmpty(sVale) && (sVale.ToLower() == "false"))
                    {
                        OPCProjectConfig._RemovePersistPassword = false;
                    }
                    else
                    {
                        OPCProjectConfig._RemovePersistPassword = true;
                    }
                }
                return OPCProjectConfig._RemovePersistPassword.Value;
            }
        }

        /// <summary>
        /// Builds the same Jet OLE DB string as GetConnection but opens nothing; returns null when
        /// MdbFile finds no path.
        /// </summary>
        public static string GetConfigurationConnectionString()
        {
            string file = MdbFile;
            if (file == null)
            {
                return null;
            }
            //OLEDB version
            string sConStr;
            sConStr = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=";
            sConStr += file;
            sConStr += ";Persist Security Info=False";

            return sConStr;
        }

        /// <summary>
        /// Opens an OLE DB connection to the file from MdbFile, or returns null when there is no
        /// path. Open failures are not caught here. The caller owns the connection and must dispose
        /// it, as GetAlarmConnectionString and GetLogPath do with using.
        /// </summary>
        public static DbConnection GetConnection()
        {
            string file = MdbFile;
            if (file == null)
            {
                return null;
            }
            //OLEDB vertion
            string sConStr;
            sConStr = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=";
            sConStr += file;
            sConStr += ";Persist Security Info=False";

            DbConnection Con = DbProviderFactories.GetFactory("System.Data.OleDb").CreateConnection();
            Con.ConnectionString = sConStr;
            Con.Open();

            return Con;
        }

        /// <summary>
        /// A non-empty ConfigurationPath appSetting wins outright; otherwise the value named by
        /// AppRegistryValueName is read under the key in AppRegistryPath. Any exception is written
        /// to the console and gives null, including a null AppRegistryPath in a 64-bit process or a
        /// registry value that is not a string.
        /// </summary>
        public static string MdbFile
        {
            get
            {
                try
                {
                    string configFile = WebConfigurationManager.AppSettings["ConfigurationPath"];
                    if (!string.IsNullOrEmpty(configFile))
                    {
                        return configFile;
                    }

                    string registryPath = WebConfigurationManager.AppSettings["AppRegistryPath"];
                    string valueName = WebConfigurationManager.AppSettings["AppRegistryValueName"];

                    // In a 64-bit process, a HKEY_LOCAL_MACHINE\SOFTWARE\ path is redirected into
                    // Wow6432Node. Substring(28) drops exactly the 28 characters of that prefix,
                    // so HKEY_LOCAL_MACHINE\SOFTWARE\Foo\Bar becomes
                    // HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Foo\Bar. The prefix test ignores
                    // case, and a path already under Wow6432Node is left unchanged.
                    if (Environment.Is64BitProcess)
                    {
                        if (registryPath.ToUpper().StartsWith(@"HKEY_LOCAL_MACHINE\SOFTWARE\") &&
                            !registryPath.ToUpper().StartsWith(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432NODE\"))
                        {
                            registryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\" + registryPath.Substring(28);
                        }
                    }

                    string file = (string)Registry.GetValue(registryPath, valueName, null);

                    if (string.IsNullOrEmpty(file))
                    {
                        return null;
                    }

                    return file;
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the first Databases row named ProcessDB. ProviderID 0 returns its ConnectionString
        /// column as is, ProviderID 2 builds a Jet OLE DB string from its DataSource column, and
        /// any other ID gives null. A missing config file or missing row also gives null.
        /// Exceptions are written to the console instead of being thrown.
        /// </summary>
        public static string GetAlarmConnectionString()
        {
            string sConStr = null;
            
            try
            {
                using (DbConnection DBCon = GetConnection())
                {
                    if (DBCon == null)
                    {
                        return null;
                    }

                    DbCommand cmd;
                    DbDataReader reader;

                    cmd = DBCon.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [Databases] WHERE Name='ProcessDB'";

                    reader = cmd.ExecuteReader();
                    if (!reader.Read())
                    {
                        DBCon.Close();
                        return null;
                    }

                    int iProvideID = reader.GetInt32(reader.GetOrdinal("ProviderID"));
                    switch (iProvideID)
                    {
                        case 0:
                            {
                                sConStr = reader.GetString(reader.GetOrdinal("ConnectionString"));
                            }
                            break;
                        case 2:
                            {
                                sConStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";
                                sConStr += reader.GetString(reader.GetOrdinal("DataSource"));
                            }
                            break;
                    }

                    DBCon.Close();
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }

            return sConStr;
        }

        /// <summary>
        /// Takes Root_Location from SyncControllerRoot row ID 1 and appends a LOG subfolder ending
        /// in a backslash: C:\Data and C:\Data\ both give C:\Data\LOG\. No config file, no such row
        /// or any read error, for example a NULL Root_Location, leaves the result null.
        /// </summary>
        public static string GetLogPath()
        {
            string sPath = null;

            try
            {
                using (DbConnection DBCon = GetConnection())
                {
                    if (DBCon == null)
                    {
                        return null;
                    }

                    DbCommand cmd = DBCon.CreateCommand();
                    cmd.CommandText = "SELECT Root_Location FROM [SyncControllerRoot] WHERE ID=1";

                    DbDataReader reader = cmd.ExecuteReader();
                    if (!reader.Read())
                    {
                        DBCon.Close();
                        return null;
                    }
                    sPath = reader.GetString(reader.GetOrdinal("Root_Location"));
                    if (!sPath.EndsWith(@"\"))
                    {
                        sPath += @"\";
                    }
                    sPath += @"LOG\";

                    DBCon.Close();
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }

            return sPath;
        }

        /// <summary>
        /// Maps the Provider keyword to an ADO.NET invariant name. The three listed Jet and ACE
        /// names, or any provider containing oledb, give System.Data.OleDb; for example,
        /// Provider=SQLOLEDB matches through the substring rule. No Provider keyword, any other
        /// provider, or a string the builder cannot parse gives System.Data.SqlClient.
        /// </summary>
        public static string GetProviderNameFromConnectionString(string ConnectionString)
        {
            string ProviderName = "System.Data.SqlClient";
            try
            {
                System.Data.Common.DbConnectionStringBuilder csBuilder = new System.Data.Common.DbConnectionStringBuilder(true);
                csBuilder.ConnectionString = ConnectionString;
                if (csBuilder.ContainsKey("Provider"))
                {
                    string sProvider = csBuilder["Provider"].ToString().ToLower();
                    switch (sProvider)
                    {
                        case "microsoft.jet.oledb.3.51":
                        case "microsoft.jet.oledb.4.0":
                        case "microsoft.ace.oledb.12.0":
                            ProviderName = "System.Data.OleDb";
                            break;
                        default:
                            if (sProvider.Contains("oledb"))
                            {
                                ProviderName = "System.Data.OleDb";
                            }
                            break;
                    }
                }
            }
            catch
            {

            }
            return ProviderName;
        }

        /// <summary>
        /// Returns false only when Provider names one of the listed Jet, ACE or MySQL providers; a
        /// missing keyword or an unparsable string keeps true. GetFullConnectionString uses the
        /// result to choose between adding Integrated Security=SSPI and removing it.
        /// </summary>
        protected static bool SupportIntegratedSecurity(string ConnectionString)
        {
            bool bUseWindowsAutentification = true; // default value

            try
            {
                System.Data.Common.DbConnectionStringBuilder csBuilder = new System.Data.Common.DbConnectionStringBuilder(true);
                csBuilder.ConnectionString = ConnectionString;
                if (csBuilder.ContainsKey("Provider"))
                {
                    string sProvider = csBuilder["Provider"].ToString().ToLower();
                    switch (sProvider)
                    {
                        case "microsoft.jet.oledb.3.51":
                        case "microsoft.jet.oledb.4.0":
                        case "microsoft.ace.oledb.12.0":
                        case "mysql provider":
                        case "mysqlprov":
                            bUseWindowsAutentification = false;
                            break;
                    }
                }
            }
            catch { }

            return bUseWindowsAutentification;
        }

        /// <summary>
        /// OLE DB connections are asked only for rows of type TABLE; other connections return the
        /// provider's unfiltered TABLES collection. With WindowsNTAuth, the work runs while
        /// impersonating the current HTTP user, which must carry a WindowsIdentity or an exception
        /// is thrown. Connection and schema errors reach the caller in both branches.
        /// </summary>
        public static DataTable GetTables(string sConnectionStr, bool WindowsNTAuth, string sUser, string sPassword)
        {
            DataTable schemaTable = null;
            if (WindowsNTAuth)
            {
                System.Security.Principal.WindowsIdentity identity =
                System.Web.HttpContext.Current.User.Identity as System.Security.Principal.WindowsIdentity;

                if (identity == null)
                {
                    throw new Exception("Can't get windows identity.");
                }

                System.Security.Principal.WindowsImpersonationContext winImpCtx = null;
                Exception exc = null;
                try
                {
                    // Impersonation starts before CreateConnection and Open, so that integrated
                    // security logs in as the request's user rather than the process account.
                    winImpCtx = identity.Impersonate();

                    using (DbConnection DBCon = OPCProjectConfig.CreateConnection(sConnectionStr, WindowsNTAuth, sUser, sPassword))
                    {
                        DBCon.Open();

                        if (DBCon is System.Data.OleDb.OleDbConnection)
                        {
                            // The restrictions are catalog, schema, table name and table type;
                            // only the type is fixed, to TABLE, which leaves views and system
                            // tables out.
                            schemaTable = ((System.Data.OleDb.OleDbConnection)DBCon).GetOleDbSchemaTable(
                            System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                        }
                        else
                        {
                            schemaTable = DBCon.GetSchema("TABLES");
                        }

                        DBCon.Close();
                    }
                }
                catch (Exception ex)
                {
                    exc = ex;
                }
                finally
                {
                    if (winImpCtx != null)
                    {
                        winImpCtx.Undo();
                    }
                }

                // The exception was held until the finally block undid impersonation, so it is
                // rethrown only once the thread runs under its own identity again.
                if (exc != null)
                {
                    throw exc;
                }
            }
            else
            {
                using (DbConnection DBCon = OPCProjectConfig.CreateConnection(sConnectionStr, WindowsNTAuth, sUser, sPassword))
                {
                    DBCon.Open();

                    if (DBCon is System.Data.OleDb.OleDbConnection)
                    {
                        schemaTable = ((System.Data.OleDb.OleDbConnection)DBCon).GetOleDbSchemaTable(
                            System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    }
                    else
                    {
                        schemaTable = DBCon.GetSchema("TABLES");
                    }

                    DBCon.Close();
                }
            }

            return schemaTable;
        }

		/// <summary>
		/// Same flow as GetTables, but returns the columns of the table named sTable. For OLE DB
		/// the name is the third restriction with the column restriction left null; for other
		/// providers it is the third entry of the COLUMNS restrictions.
		/// </summary>
		public static DataTable GetColumnsForTable(string sConnectionStr, string sTable, bool WindowsNTAuth, string sUser, string sPassword)
		{
			DataTable schemaTable = null;
			if (WindowsNTAuth)
			{
				System.Security.Principal.WindowsIdentity identity =
				System.Web.HttpContext.Current.User.Identity as System.Security.Principal.WindowsIdentity;

				if (identity == null)
				{
					throw new Exception("Can't get windows identity.");
				}

				System.Security.Principal.WindowsImpersonationContext winImpCtx = null;
				Exception exc = null;
				try
				{
					winImpCtx = identity.Impersonate();

					using (DbConnection DBCon = OPCProjectConfig.CreateConnection(sConnectionStr, WindowsNTAuth, sUser, sPassword))
					{
						DBCon.Open();

						if (DBCon is System.Data.OleDb.OleDbConnection)
						{
							schemaTable = ((System.Data.OleDb.OleDbConnection)DBCon).GetOleDbSchemaTable(
								System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { null, null, sTable,null });
						}
						else
						{
							schemaTable = DBCon.GetSchema("COLUMNS", new string[]{null,null,sTable});
						}

						DBCon.Close();
					}
				}
				catch (Exception ex)
				{
					exc = ex;
				}
				finally
				{
					if (winImpCtx != null)
					{
						winImpCtx.Undo();
					}
				}

				if (exc != null)
				{
					throw exc;
				}
			}
			else
			{
				using (DbConnection DBCon = OPCProjectConfig.CreateConnection(sConnectionStr, WindowsNTAuth, sUser, sPassword))
				{
					DBCon.Open();

					if (DBCon is System.Data.OleDb.OleDbConnection)
					{
						schemaTable = ((System.Data.OleDb.OleDbConnection)DBCon).GetOleDbSchemaTable(
							System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { null, null, sTable ,null});
					}
					else
					{
						schemaTable = DBCon.GetSchema("COLUMNS", new string[] { null, null, sTable });
					}

					DBCon.Close();
				}
			}

			return schemaTable;
		}

        /// <summary>
        /// When RemovePersistPassword is true and a Password keyword exists, both Password and User
        /// ID are removed; a User ID without a Password stays. The builder re-serializes the
        /// string, so spacing and keyword order can change even when nothing is removed. With the
        /// setting false, the input is returned untouched.
        /// </summary>
        public static string GetConnectionStringWithoutUser(string ConnectionString)
        {
            if (RemovePersistPassword == false)
            {
                return ConnectionString;
            }
            System.Data.Common.DbConnectionStringBuilder csBuilder = new System.Data.Common.DbConnectionStringBuilder(true);
            csBuilder.ConnectionString = ConnectionString;

            if (csBuilder.ContainsKey("Password"))
            {
                csBuilder.Remove("Password");
                if (csBuilder.ContainsKey("User ID"))
                {
                    csBuilder.Remove("User ID");
                }
            }

            return csBuilder.ConnectionString;
        }

		/// <summary>
		/// For SQL login, User ID and Password come from the arguments and Integrated Security is
		/// dropped. For Windows login, Persist Security Info is forced to false when present and
		/// RemovePersistPassword is on. Integrated Security=SSPI is then set for providers
		/// SupportIntegratedSecurity accepts and removed for Jet, ACE and MySQL. For example,
		/// Provider=SQLOLEDB;Data Source=s with Windows login gains Integrated Security=SSPI.
		/// </summary>
		public static string GetFullConnectionString(string sConnectionStr, bool bUseWindowsAutentification, string sUser, string sPassword)
        {
            System.Data.Common.DbConnectionStringBuilder csBuilder = new System.Data.Common.DbConnectionStringBuilder(true);

			csBuilder.ConnectionString = sConnectionStr;
            if (!bUseWindowsAutentification)
            {
                csBuilder.Add("User ID", sUser);
                csBuilder.Add("Password", sPassword);

                if (csBuilder.ContainsKey("Integrated Security"))
                {
                    csBuilder.Remove("Integrated Security");
                }
            }
            else
            {
                if (RemovePersistPassword)
                {
					if (csBuilder.ContainsKey("Persist Security Info"))
					{
						csBuilder["Persist Security Info"] = false;
					}
                }

                if (SupportIntegratedSecurity(sConnectionStr))
                {
					csBuilder["Integrated Security"] = "SSPI";
                }
                else
                {
                    if (csBuilder.ContainsKey("Integrated Security"))
                    {
                        csBuilder.Remove("Integrated Security");
                    }
                }
            }

            return csBuilder.ConnectionString;
        }

		/// <summary>
		/// Builds but does not open the connection. The result is an OdbcConnection when the
		/// original string names MSDASQL and an OLE DB connection otherwise, each carrying the
		/// credentials from GetFullConnectionString. Callers open and dispose it.
		/// </summary>
		public static DbConnection CreateConnection(string sConnectionStr, bool WindowsNTAuth, string sUser, string sPassword)
        {
            DbConnection Conn = null;

			string sFullConnectionStr = OPCProjectConfig.GetFullConnectionString(sConnectionStr, WindowsNTAuth, sUser, sPassword);

			if (OPCProjectConfig.IsOdbcConnection(sConnectionStr))
			{
				System.Data.Odbc.OdbcConnectionStringBuilder OdbcCSB = new System.Data.Odbc.OdbcConnectionStringBuilder(sFullConnectionStr);

				// When no DSN keyword is given, the Data Source value is reused as the DSN name.
				if ((string.IsNullOrEmpty(OdbcCSB.Dsn)) && (OdbcCSB["Data Source"] != null))
				{
					string sDSN = OdbcCSB["Data Source"].ToString();
					OdbcCSB.Dsn = sDSN;
				}

				Conn = new System.Data.Odbc.OdbcConnection(OdbcCSB.ConnectionString);
			}
			else
			{
				Conn = DbProviderFactories.GetFactory("System.Data.OleDb").CreateConnection();
				Conn.ConnectionString = sFullConnectionStr;
			}

            return Conn;
        }

        /// <summary>
        /// Case-insensitive substring test for the exact text provider=msdasql; a null string
        /// throws.
        /// </summary>
        public static bool IsOdbcConnection(string sConnectionStr)
        {
            if (sConnectionStr.ToLower().Contains("provider=msdasql")) 
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

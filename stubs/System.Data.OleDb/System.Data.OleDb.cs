// Stand-in for the OLE DB / Jet provider ("System.Data.OleDb"), which Mono does not implement: the gateway's
// Access databases are SQLite files here, and this factory answers the provider name with SQLite connections
// (Mono.Data.Sqlite does the work) that take the OLE DB connection strings the site writes. Registered by
// OleDbSqliteModule (web.config), which replaces the provider's row of DbProviderFactories.
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Web;
using Mono.Data.Sqlite;

namespace System.Data.OleDbSqlite
{
    public class OleDbSqliteModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            // Mono ignores a config entry for a built-in provider name, so the loaded table itself is changed.
            DbProviderFactories.GetFactoryClasses();
            var table = (DataTable)typeof(DbProviderFactories).GetField("_providerTable", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (table)
            {
                table.Columns["AssemblyQualifiedName"].ReadOnly = false;
                foreach (DataRow row in table.Select("InvariantName = 'System.Data.OleDb'"))
                    row["AssemblyQualifiedName"] = typeof(OleDbSqliteFactory).AssemblyQualifiedName;
            }
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Only connections, commands, data adapters and parameters are created here.
    /// CreateCommandBuilder and CreateConnectionStringBuilder keep the DbProviderFactory defaults,
    /// which return null, unlike OleDbFactory.
    /// </summary>
    public sealed class OleDbSqliteFactory : DbProviderFactory
    {
        public static readonly OleDbSqliteFactory Instance = new OleDbSqliteFactory();
        public override DbConnection CreateConnection() { return new OleDbSqliteConnection(); }
        public override DbCommand CreateCommand() { return new OleDbSqliteCommand(new SqliteCommand()); }
        public override DbDataAdapter CreateDataAdapter() { return new OleDbSqliteDataAdapter(); }
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
    }

    public sealed class OleDbSqliteDataAdapter : DbDataAdapter { }

    public sealed class OleDbSqliteConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        string connectionString;

        // Provider, User ID, Password, Persist Security Info and Integrated Security mean nothing to a SQLite file.
        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                var oleDb = new DbConnectionStringBuilder { ConnectionString = value };
                object source;
                oleDb.TryGetValue("Data Source", out source);
                var sqlite = new DbConnectionStringBuilder();
                // Every key but Data Source is dropped, including Jet's own keys such as a
                // database password, which a real OLE DB connection passes on to the provider.
                sqlite["Data Source"] = source;
                sqlite["Version"] = 3;
                sqlite["FailIfMissing"] = true;
                Inner.ConnectionString = sqlite.ConnectionString;
                connectionString = value;
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        public override DataTable GetSchema(string collectionName) { return Inner.GetSchema(collectionName); }
        public override DataTable GetSchema(string collectionName, string[] restrictionValues) { return Inner.GetSchema(collectionName, restrictionValues); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new OleDbSqliteCommand(Inner.CreateCommand()) { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OleDbSqliteCommand : DbCommand
    {
        readonly SqliteCommand inner;
        OleDbSqliteConnection connection;

        internal OleDbSqliteCommand(SqliteCommand inner) { this.inner = inner; }

        public override string CommandText { get { return inner.CommandText; } set { inner.CommandText = value; } }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return inner.Transaction; } set { inner.Transaction = (SqliteTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (OleDbSqliteConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { inner.Prepare(); }
        public override int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return inner.ExecuteScalar(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return inner.ExecuteReader(behavior); }
    }
}

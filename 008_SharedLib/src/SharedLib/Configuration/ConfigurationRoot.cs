namespace SharedLib.Configuration
{
    using System;

    /// <summary>
    /// Database servers the service runs on, with the codes that <c>ServiceSettings.DatabaseType</c> stores
    /// (0 is MySQL, its port 3306; any other is SQL Server, its port 1433).
    /// </summary>
    public enum DatabaseServerType
    {
        MySql = 0,
        MsSql = 1
    }

    /// <summary>
    /// The service's configuration as saved in its JSON file: the service's database and the global subscription.
    /// The older binary form, <c>ServiceSettings</c>, keeps the same values flat as DatabaseType, DbConnectionString,
    /// LicenseUsername and LicensePassword.
    /// </summary>
    public class ConfigurationRoot
    {
        public ServiceConfig Service { get; set; }

        public GlobalConfig Global { get; set; }

        /// <summary>
        /// Creates every section with its default values.
        /// </summary>
        public void SetDefaults()
        {
            Service = new ServiceConfig() { Database = new ServiceDatabaseConfig() };
            Global = new GlobalConfig() { Subscription = new GlobalSubscriptionConfig() };
        }
    }

    public class ServiceConfig
    {
        public ServiceDatabaseConfig Database { get; set; }
    }

    public class ServiceDatabaseConfig
    {
        public DatabaseServerType DbType { get; set; }

        public String DbConnectionString { get; set; }

        /// <summary>
        /// Sets back to its default a value that the file may hold but the service does not know.
        /// </summary>
        public void ResetInvalidProperties()
        {
            if (!Enum.IsDefined(typeof(DatabaseServerType), DbType))
                DbType = DatabaseServerType.MySql;
        }
    }

    public class GlobalConfig
    {
        public GlobalSubscriptionConfig Subscription { get; set; }
    }

    /// <summary>
    /// The account of the maker's licence service that the subscription is checked with.
    /// </summary>
    public class GlobalSubscriptionConfig
    {
        public String SubscriptionUsername { get; set; }

        public String SubscriptionPassword { get; set; }
    }
}

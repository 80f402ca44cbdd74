/*
 * Sets up database access from the application configuration and hands out DBEngine instances. The
 * ConnectionProvider static constructor does this in order: it reads the connection string named
 * by the StdConnection app setting, then resolves its provider factory. It then lets
 * DBSpecificInfo choose the parameter prefix and identifier quotes, and blocks until the type
 * cache load queued on the thread pool completes. GetInstance then either reuses the last engine's
 * connection through a weak reference or opens a new one. Engines bound to a transaction are
 * tracked separately until the transaction's Concluded event releases them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Threading;

namespace ZALNOMEX {namespace LightOne{

#region Internal Types
    /// <summary>
    /// Pairs an object id with its class name, both kept as strings in DBField-marked fields that
    /// map to the id and class_name columns.
    /// </summary>
    internal sealed class InheritanceBridge : Interfaces.IMyObject
    {
        public InheritanceBridge(Guid id,string className)
        {
            // An empty Guid or a null or empty class name is rejected, so every instance carries a
            // usable key and class.
            if (className == null || className == String.Empty || id == Guid.Empty)
                throw new ArgumentNullException("InheritanceTableBridge, id or className argument cannot be null.");
            this.className = className;
            this.id = id.ToString();
        }
        [DBField("id")]
        string id;
        [DBField("class_name")]
        string className;

        public Guid Id
        {
            get { return new Guid(id); }
        }

        public string ClassName
        {
            get { return className; }
        }
    }
#endregion

namespace Data
{
    /// <summary>
    /// Holds provider-specific SQL syntax in static fields that stay unset until Initialize runs
    /// from the ConnectionProvider static constructor.
    /// </summary>
    public sealed class DBSpecificInfo
    {
        const char SPLITTER = ';';

        static string parameterPrefix;
        static string[] quote;
        static string factoryName;

        public static string ParameterPrefix
        {
            get { return DBSpecificInfo.parameterPrefix; }
        }
        public static string QuoteStart
        {
            get { return DBSpecificInfo.quote[0]; }
        }
        public static string QuoteEnd
        {
            get { return DBSpecificInfo.quote[1]; }
        }
        public static string FactoryName
        {
            get { return DBSpecificInfo.factoryName; }
        }

        internal static void Initialize(DbProviderFactory factory)
        {
            factoryName = factory.GetType().Name;
            List<string> keys = new List<string>();
            keys.AddRange(ConfigurationManager.AppSettings.AllKeys);

            // Custom settings are first in order to permmits overrides.
            if (keys.Contains("CustomParameterPrefix"))
            {
                // The custom prefix is accepted only together with both quote keys, so a missing
                // key fails here rather than leaving the quotes half filled.
                if (!keys.Contains("CustomQuoteStart"))
                    throw new ConfigurationErrorsException("Required key \"CustomQuoteStart\" when \"CustomParameterPrefix\" is defined.");
                if (!keys.Contains("CustomQuoteEnd"))
                    throw new ConfigurationErrorsException("Required key \"CustomQuoteEnd\" when \"CustomParameterPrefix\" is defined.");

                DBSpecificInfo.parameterPrefix = ConfigurationManager.AppSettings["CustomParameterPrefix"];
                DBSpecificInfo.quote = new string[2];
                DBSpecificInfo.quote[0] = ConfigurationManager.AppSettings["CustomQuoteStart"];
                DBSpecificInfo.quote[1] = ConfigurationManager.AppSettings["CustomQuoteEnd"];
            }
            else
                switch (factory.GetType().Name)
                {
                    case "SqlClientFactory":
                        DBSpecificInfo.parameterPrefix = Properties.Settings.Default.SqlServerPrefix;
                        DBSpecificInfo.quote = Properties.Settings.Default.SqlServerQuote.Split(DBSpecificInfo.SPLITTER);
                        break;
                    case "MySqlClientFactory":
                        DBSpecificInfo.parameterPrefix = Properties.Settings.Default.MySqlPrefix;
                        DBSpecificInfo.quote = Properties.Settings.Default.MySqlQuote.Split(DBSpecificInfo.SPLITTER);
                        break;
                    case "OdbcFactory":
                        DBSpecificInfo.parameterPrefix = Properties.Settings.Default.OdbcPrefix;
                        DBSpecificInfo.quote = Properties.Settings.Default.OdbcQuote.Split(DBSpecificInfo.SPLITTER);
                        break;
                    default:
                        // Any other provider stops initialization, which the ConnectionProvider
                        // static constructor then wraps as a configuration error.
                        throw new OperationCanceledException("The current database don't be supported by ZALNOMEX.LightOne and Custom configuration not set on app.config file.");
                }
        }
    }
    internal static class ConnectionProvider
    {
        static DbProviderFactory factory;
        static ConnectionStringSettings setting;
        public static DbProviderFactory Factory { get { return factory; } }
        public static ConnectionStringSettings Setting { get { return setting; } }

        /// <summary>
        /// Each read creates and opens a new connection. On failure, a partly built connection is
        /// disposed before the error is rethrown.
        /// </summary>
        private static DbConnection Connection
        {
            get
            {
                DbConnection cnn = null;
                try
                {
                    cnn = factory.CreateConnection();
                    cnn.ConnectionString = setting.ConnectionString;
                    cnn.Open();
                    return cnn;
                }
                catch (Exception ex)
                {
                    if (cnn != null)
                        cnn.Dispose();
                    throw new ConfigurationErrorsException("LightOne unable to open the connection with the passed connection string.", ex);
                }
            }
        }

        static ConnectionProvider()
        {
            try
            {
                // The event is handed only to Cache.TypesPool.Load as its work item state, and
                // WaitOne blocks the constructor until it is set.
                AutoResetEvent typesLoaded = new AutoResetEvent(false);
                string connect = ConfigurationManager.AppSettings["StdConnection"];
                setting = ConfigurationManager.ConnectionStrings[connect];
                factory = DbProviderFactories.GetFactory(setting.ProviderName);
                
                DBSpecificInfo.Initialize(factory);

                ThreadPool.QueueUserWorkItem(Cache.TypesPool.Load,typesLoaded);

                typesLoaded.WaitOne();
            }
            catch (Exception ex)
            {
                // Because this is a static constructor, callers see this as a
                // TypeInitializationException, and ConnectionProvider stays unusable for the rest
                // of the application domain.
                throw new ConfigurationErrorsException("The app.config or web.config, don't be cofigured correctly.", ex);
            }
        }

        static WeakReference<DBEngine> dbe;
        static WeakReference<DBEngine> trxDbe;
        internal static DBEngine GetInstance()
        {
            DBEngine dbe, cached = ConnectionProvider.dbe != null ? ConnectionProvider.dbe.Target : null; // read once, as it can be collected
            // The previous engine's inner connection is reused only when that engine is still
            // alive, no transactional engine is pending and the connection is not broken.
            // Otherwise a fresh connection is opened.
            if (cached != null && trxDbe == null
                && cached.Connection.State != ConnectionState.Broken)
            {
                dbe = new DBEngine(cached.InnerConnection);
            }
            else
                dbe = new DBEngine(Connection);

            // Weak reference service to provide object reutilization.
            ConnectionProvider.dbe = new WeakReference<DBEngine>(dbe);
            return dbe;
        }

        /// <summary>
        /// The engine is stored in trxDbe, which blocks connection reuse in GetInstance() until the
        /// transaction raises Concluded.
        /// </summary>
        internal static DBEngine GetInstance(MyDbTransaction trx)
        {
            DBEngine dbe = new DBEngine(trx.InnerTransaction);
            GC.KeepAlive(dbe);
            trxDbe = new WeakReference<DBEngine>(dbe);
            trx.Concluded += new EventHandler(trx_Concluded);
            return dbe;
        }

        /// <summary>
        /// When the transaction ends, its engine becomes the cached one if nothing else is cached,
        /// and clearing trxDbe lets GetInstance() reuse connections again.
        /// </summary>
        static void trx_Concluded(object sender, EventArgs e)
        {
            if (dbe == null)
                dbe = new WeakReference<DBEngine>(trxDbe.Target);
            trxDbe = null;
        }


        /// <summary>
        /// Moves an engine to transactional tracking only if it is the currently cached engine. Its
        /// Transaction is cast to MyDbTransaction so the handler can subscribe to Concluded.
        /// </summary>
        internal static void DefineTransactional(DBEngine dbe)
        {
            GC.KeepAlive(dbe);
            if (ConnectionProvider.dbe != null && dbe == ConnectionProvider.dbe.Target)
            {
                ConnectionProvider.dbe = null;
                trxDbe = new WeakReference<DBEngine>(dbe);
                ((MyDbTransaction)trxDbe.Target.Transaction).Concluded += new EventHandler(trx_Concluded);
            }
        }
    }
}
}
}
namespace ZALNOMEX.LightOne.Interfaces
{
    public interface IDeleteAcessible : IMyObject
    {
        void Delete();
        void Delete(IDbTransaction trx);
    }
    /// <summary>
    /// A deferred reference to a MyObject that can be set either by id or by value. Load fetches
    /// it, optionally inside a transaction, and the interface exposes Loading and Loaded events.
    /// </summary>
    public interface ILazy
    {
        event TransactionHandler Loaded;
        event TransactionHandler Loading;
        Type Type { get; }
        MyObject Value { get; }
        Guid Id { get; }

        void Set(Guid id);
        void Set(MyObject value);

        void Load();
        void Load(IDbTransaction trx);
    }

    public interface ILoadAcessible:IMyObject
    {
        void Load();
        void Load(IDbTransaction trx);
    }

    /// <summary>
    /// The minimal contract shared by mapped objects, namely an identifier and a class name.
    /// </summary>
    public interface IMyObject
    {
        Guid Id { get; }
        string ClassName { get; }
    }

    public interface ISaveAcessible : IMyObject
    {
        void Save();
        void Save(IDbTransaction trx);
    }
} 

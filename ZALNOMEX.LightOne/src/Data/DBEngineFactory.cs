/*
 * Holds the process-wide provider factory and connection setting, read when the class is first
 * used from the StdConnection app setting and the connection string entry it names. Hands out
 * DBEngine instances under a single lock, opening a new connection for each engine that is not
 * built on a transaction. The overload taking a setting first switches the shared factory and
 * configuration to that setting's provider. Also records the last plain engine in dbe and the
 * engine bound to a transaction in trxDbe, moving an engine to trxDbe when DefineTransactional is
 * called and toward dbe when its transaction concludes.
 */
#region Using
using System;
using System.Configuration;
using System.Data.Common;
#endregion

namespace ZALNOMEX.LightOne.Data
{
    /// <summary>
    /// Internal class LightOne for initial configuration, maintain a DbProviderFactory for create connections,
    /// after creating and open a Connection, the DbEngineFactory pass the connection for new Engine instance.
    /// </summary>
    internal static class DBEngineFactory
    {
        #region Fields
        /// <summary>
        /// Guards factory switches and the dbe/trxDbe pair. SetFactoryConfig, NewConnection and
        /// engine construction all run inside it, so engines are created one at a time.
        /// </summary>
        private static object locker;
        private static DbProviderFactory factory;
        private static ConnectionStringSettings setting;
        /// <summary>
        /// Holds the most recent engine created without a transaction; DefineTransactional clears
        /// it when that same engine gets a transaction.
        /// </summary>
        private static WeakReference<DBEngine> dbe;
        /// <summary>
        /// Holds the engine currently bound to a transaction; trx_Concluded clears it.
        /// </summary>
        private static WeakReference<DBEngine> trxDbe;
        #endregion

        #region Properties

        public static DbProviderFactory Factory
	    {
            get { return factory; }
	    }

        public static ConnectionStringSettings Setting
        {
            get { return setting; }
        }
        #endregion

        #region Constructor

        static DBEngineFactory()
        {
            locker = new object();

            try
            {
                // Calling Load forces the TypesPool assembly scan to run now, before
                // configuration; any failure of that scan is ignored.
                ZALNOMEX.LightOne.Cache.TypesPool.Load();
            }
            catch { }

            // Any failure here makes the static constructor throw, so every later use of
            // DBEngineFactory fails with TypeInitializationException.
            try
            {
				string stdCon = System.Configuration.ConfigurationManager.AppSettings["StdConnection"];
				// When no connection string entry has the name given by StdConnection, setting is
				// null, reading ProviderName throws, and the general catch reports it.
				setting = ConfigurationManager.ConnectionStrings[stdCon];
                factory = DbProviderFactories.GetFactory(setting.ProviderName);
                DBEngine.DbProviderFactory = factory;
                if (DBEngine.Setting == null) // a setting given by code before the first engine stays
                    DBEngine.Setting = setting;
                Configuration.Initialize(factory);
            }
            catch (ConfigurationErrorsException cex)
            {
                throw new ConfigurationErrorsException("The configuration file probably don't well know formated.", cex);
            }
            catch (Exception ex)
            {
                throw new ConfigurationErrorsException("The app.config or web.config, dont't be configured correctly or connstring don't supplyed by code.", ex);
            }
        }
        #endregion

        /// <summary>
        /// Replaces the shared factory for all later engines, not only for the current call, and
        /// reinitializes Configuration with it.
        /// </summary>
        private static void SetFactoryConfig(ConnectionStringSettings setting)
        {
            try
            {
                factory = DbProviderFactories.GetFactory(setting.ProviderName);
                Configuration.Initialize(factory);
            }
            catch (Exception ex)
            {
                throw new ConfigurationErrorsException("The setting supplyed by code is wrong.", ex);
            }
        }

        /// <summary>
        /// Returns an open connection. On failure the partly made connection is disposed and the
        /// error is wrapped, so callers never receive a closed connection.
        /// </summary>
        private static DbConnection NewConnection(ConnectionStringSettings setting)
        {
            DbConnection conn = null;
            try
            {
                conn = factory.CreateConnection();
                conn.ConnectionString = setting.ConnectionString;
                conn.Open();
                return conn;
            }
            catch (Exception ex)
            {
                if (conn != null)
                    conn.Dispose();
                throw new ConfigurationErrorsException("LightOne unable to open the connection with the passed connection string.", ex);
            }
        }

        #region Factory Engines
        internal static DBEngine GetEngine()
        {
            lock (locker)
            {
                // Each call opens a new connection and records the engine as dbe, replacing any
                // earlier one.
                DBEngine dbe = new DBEngine(NewConnection(setting));
                DBEngineFactory.dbe = new WeakReference<DBEngine>(dbe);
                GC.KeepAlive(DBEngineFactory.dbe);
                return dbe;
            }
        }

        internal static DBEngine GetEngine(ConnectionStringSettings setting)
        {
            lock (locker)
            {
                SetFactoryConfig(setting);
                DBEngine dbe = new DBEngine(NewConnection(setting));
                DBEngineFactory.dbe = new WeakReference<DBEngine>(dbe);
                GC.KeepAlive(DBEngineFactory.dbe);
                return dbe;
            }
        }

        internal static DBEngine GetEngine(MyDbTransaction trx)
        {
            lock (locker)
            {
                // Builds the engine on the transaction's connection, records it as trxDbe and
                // leaves dbe as it is.
                DBEngine dbe = new DBEngine(trx.InnerTransaction);
                trxDbe = new WeakReference<DBEngine>(dbe);
                trx.Concluded += new EventHandler(trx_Concluded);
                GC.KeepAlive(dbe);
                return dbe;
            }
        }

        static void trx_Concluded(object sender, EventArgs e)
        {
            lock (locker)
            {
                // When a transaction ends, its engine becomes dbe only if no plain engine is
                // recorded; trxDbe is cleared in either case.
                if (dbe == null)
                    dbe = new WeakReference<DBEngine>(trxDbe.Target);

                trxDbe = null;
            }
        }

        internal static void DefineTransactional(DBEngine dbe)
        {
            GC.KeepAlive(dbe);
            // Acts only when dbe holds this exact engine, compared by reference. The engine then
            // moves from dbe to trxDbe, and its current transaction's Concluded event is hooked so
            // trx_Concluded runs when it ends.
            lock (locker)
            if (DBEngineFactory.dbe != null && dbe == DBEngineFactory.dbe.Target)
            {
                DBEngineFactory.dbe = null;
                trxDbe = new WeakReference<DBEngine>(dbe);
                (trxDbe.Target.Transaction as MyDbTransaction).Concluded += new EventHandler(DBEngineFactory.trx_Concluded);
            }
        }

        #endregion
    }
}

/*
 * Holds process-wide SQL settings built once from a DbProviderFactory: the parameter prefix, the
 * identifier quote pair, the factory name and type, and a case transform. Initialize must run
 * before Instance. Later Initialize calls return the first instance and ignore their factory.
 * Custom appSettings keys take priority, then built-in per-provider Settings, then the factory's
 * command builder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using ZALNOMEX.LightOne.Properties;

namespace ZALNOMEX.LightOne.Data
{
    internal sealed class Configuration
    {
        #region Fields
        private const char SPLITTER = ';';
        /// <summary>
        /// This field is created by the first Initialize call and never replaced afterwards.
        /// </summary>
        static Configuration instance;

        string parameterPrefix;
        /// <summary>
        /// The array has two elements, start and end, which QuoteStart and QuoteEnd read by index.
        /// </summary>
        string[] quote;
        string factoryName;
        Type factoryType;

        SqlCaseTransform transform;

        #endregion Fields
        #region Properties
        public string ParameterPrefix { get { return parameterPrefix; } }
        public string QuoteStart { get { return quote[0]; } }
        public string QuoteEnd { get { return quote[1]; } }
        public string FactoryName { get { return factoryName; } }
        public Type FactoryType { get { return factoryType; } }
        public SqlCaseTransform Transform { get { return transform; } }

        #endregion Properties
        #region Construction
        /// <summary>
        /// When an instance already exists, the factory argument is not examined at all.
        /// </summary>
        internal static Configuration Initialize(DbProviderFactory factory)
        {
            if(instance == null)
            {
                instance = new Configuration(factory);
            }
            return instance;
        }
        internal static Configuration Instance()
        {
            if (instance == null)
            {
                throw new InvalidProgramException("Configuration don't initialized, call Initialize function first.");
            }
            return instance;
        }
        private Configuration(DbProviderFactory factory)
        {
            factoryName = factory.GetType().Name;
            factoryType = factory.GetType();
            List<string> keys = new List<string>();
            keys.AddRange(ConfigurationManager.AppSettings.AllKeys);
            // A custom prefix requires both custom quote keys, and a missing one throws
            // ConfigurationErrorsException. Quote keys present without the prefix key are ignored.
            if (keys.Contains("CustomParameterPrefix"))
            {
                if (!keys.Contains("CustomQuoteStart"))
                {
                    throw new ConfigurationErrorsException("Required key \"CustomQuoteStart\" when \"CustomParameterPrefix\" is defined.");
                }
                if (!keys.Contains("CustomQuoteEnd"))
                {
                    throw new ConfigurationErrorsException("Required key \"CustomQuoteEnd\" when \"CustomParameterPrefix\" is defined.");
                }
                this.parameterPrefix = ConfigurationManager.AppSettings["CustomParameterPrefix"];
                this.quote = new string[2];
                this.quote[0] = ConfigurationManager.AppSettings["CustomQuoteStart"];
                this.quote[1] = ConfigurationManager.AppSettings["CustomQuoteEnd"];
            }
            else
            {
                // The match is on the factory's simple class name, so any provider whose factory
                // class has one of these names receives that group of settings.
                switch (factory.GetType().Name)
                {
                    case "SqlClientFactory":
                        this.parameterPrefix = Settings.Default.SqlServerPrefix;
                        // The setting holds both quotes separated by ';'; for example, "[;]"
                        // splits into "[" and "]". A setting without ';' yields one element, and
                        // QuoteEnd then throws IndexOutOfRangeException.
                        this.quote = Settings.Default.SqlServerQuote.Split(SPLITTER);
                        break;
                    case "MySqlClientFactory":
                        this.parameterPrefix = Settings.Default.MySqlPrefix;
                        this.quote = Settings.Default.MySqlQuote.Split(SPLITTER);
                        break;
                    case "OdbcFactory":
                        this.parameterPrefix = Settings.Default.OdbcPrefix;
                        this.quote = Settings.Default.OdbcQuote.Split(SPLITTER);
                        break;
                    case "OracleClientFactory":
                        this.parameterPrefix = Settings.Default.OraclePrefix;
                        this.quote = Settings.Default.OracleQuote.Split(SPLITTER);
                        break;
                    default:
                        // For an unlisted provider, the quotes come from the command builder's
                        // QuotePrefix and QuoteSuffix, and the prefix comes from the DefaultPrefix
                        // setting.
                        DbCommandBuilder commandBuilder = factory.CreateCommandBuilder();
                        this.parameterPrefix = Settings.Default.DefaultPrefix;
                        this.quote = new string[] { commandBuilder.QuotePrefix, commandBuilder.QuoteSuffix };
                        break;
                }
            }
            // Make default transform type as a None transform type.
            if (keys.Contains(typeof(SqlCaseTransform).Name))
            {
                try
                {
                    // The appSettings key is the enum's type name, "SqlCaseTransform". Any text
                    // Enum.Parse rejects is rethrown as ConfigurationErrorsException with the
                    // parse error as inner exception.
                    this.transform = (SqlCaseTransform)Enum.Parse(typeof(SqlCaseTransform), ConfigurationManager.AppSettings[typeof(SqlCaseTransform).Name]);
                }
                catch (Exception ex)
                {
                    throw new ConfigurationErrorsException(String.Format("{0} key is wrong.", typeof(SqlCaseTransform).Name), ex);
                }
            }
            else
            {
                this.transform = SqlCaseTransform.None;
            }
        }
        #endregion Construction
    }
}

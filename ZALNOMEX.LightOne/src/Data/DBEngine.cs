/*
 * Wraps one open provider connection and one command created from it, and exposes both through
 * IDbConnection and IDbCommand so callers can use the engine as either. Instances come from the
 * static GetInstance methods through DBEngineFactory; the static Mode and Setting choose between
 * the config-file setting and a setting supplied in code. The public Execute methods first run
 * Prepare, which turns {0}, {1} placeholders into prefixed named parameters. Insert, Update and
 * Delete build SQL from a MyObject and send one statement per table. Every text set through
 * CommandText gets the configured case transform, and the current transaction wrapper is kept in
 * trx until its Concluded event clears it.
 */
#region Using
using System;
using System.Data.Common;
using System.Configuration;
using System.Data;
using ZALNOMEX.LightOne;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
#endregion

namespace ZALNOMEX.LightOne.Data
{
    /// <summary>
    /// Engine for LightOne interact with database.
    /// </summary>
    public sealed class DBEngine : IDbConnection, IDbCommand, IDisposable
    {
        #region Fields
        /// <summary>
        /// Static, so Mode, Setting and the provider factory are shared by every engine in the
        /// process; a change affects the next GetInstance call.
        /// </summary>
        private static ConnStringMode mode;
        private static ConnectionStringSettings setting;
        private static DbProviderFactory dbProviderFactory;
        /// <summary>
        /// Holds the MyDbTransaction wrapper of the current transaction; Target_Concluded sets it
        /// back to null.
        /// </summary>
        private WeakReference<MyDbTransaction> trx;
        /// <summary>
        /// For an engine built from a transaction or from another engine, this is a connection
        /// shared with them, so Dispose on this engine closes it for them as well.
        /// </summary>
        private IDbConnection conn;
        /// <summary>
        /// The single command used by every execute call. Prepare, Insert, Update and Delete clear
        /// its parameters first, so the engine holds one statement at a time.
        /// </summary>
        private IDbCommand command;
        #endregion

        #region Properties

        /// <summary>
        /// Assigned by DBEngineFactory's static constructor from the provider named in the config
        /// file.
        /// </summary>
        public static DbProviderFactory DbProviderFactory
	    {
            get { return dbProviderFactory; }
            set { dbProviderFactory = value; }
	    }

        /// <summary>
        /// The mode configured.
        /// </summary>
        public static ConnStringMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Passed Setting.
        /// </summary>
        public static ConnectionStringSettings Setting
        {
            get { return setting; }
            set { setting = value; }
        }

        /// <summary>
        /// Whether to the engine is transactioned.
        /// </summary>
        public bool IsTransactioned
        {
            // Reads the inner command's Transaction, not the trx field used by the Transaction
            // property.
            get { return this.command.Transaction != null; }
        }

        /// <summary>
        /// The inner database connection.
        /// </summary>
        public DbConnection InnerConnection
        {
            get
            {
                // Null when conn is not a DbConnection, which happens after the Connection setter
                // receives a plain IDbConnection.
                return this.conn as DbConnection;
            }
        }
        #endregion
        #region Constructors

        static DBEngine()
        {
        }

        /// <summary>
        /// Default internal constructor.
        /// </summary>
        /// <param name="conn">DbConnection instance for creation of internalm command.</param>
        internal DBEngine(DbConnection conn)
        {
            try
            {
                this.conn = conn;
                // The connection is opened only when it is not open already; connections from
                // DBEngineFactory.NewConnection arrive open, so this step is skipped for them.
                if (conn.State != ConnectionState.Open)
                    this.conn.Open();
                this.command = conn.CreateCommand();
            }
            catch (Exception ex)
            {
                // Any failure, including a null conn reaching the State check, is rethrown as
                // ConfigurationErrorsException with the original as the inner exception.
                throw new ConfigurationErrorsException("LightOne unable to get connection by provider.", ex);
            }
        }

        internal DBEngine(DBEngine conn)
        {
            try
            {
                // The other engine's Connection getter returns that engine itself, so this.conn is
                // the other DBEngine and connection calls go through it. Only the command is new.
                this.conn = conn.Connection;
                if (conn.State != ConnectionState.Open)
                    this.conn.Open();
                this.command = this.conn.CreateCommand();
            }
            catch (Exception ex)
            {
                throw new ConfigurationErrorsException("LightOne unable to get connection by provider.", ex);
            }
        }

        /// <summary>
        /// Internal constructor that receive trx instance.
        /// </summary>
        /// <param name="trx"></param>
        internal DBEngine(IDbTransaction trx)
        {
            // Uses the transaction's connection as it is, without opening it.
            this.conn = trx.Connection;
            this.command = this.conn.CreateCommand();
            // Assigned after the command exists because the setter enlists that command. It also
            // registers this engine with DBEngineFactory.
            this.Transaction = trx;
        }

        /// <summary>
        /// Destructor
        /// </summary>
		~DBEngine()
		{
			// Only drops the references; closing the connection is left to Dispose.
			command=null;
			conn=null;
		}

        #endregion

        /// <summary>
        /// Factory method for create a Engine instance based on configured or passed mode and setting.
        /// </summary>
        /// <returns>Engine instance.</returns>
        public static DBEngine GetInstance()
        {
            // Programmatic mode needs Setting to be assigned in code first. Config-file mode
            // ignores Setting and uses the connection setting that DBEngineFactory read from the
            // config file.
            if (Mode == ConnStringMode.Programmatically && Setting == null)
                throw new ConfigurationErrorsException("The mode is programmatically, provide a valid ConnectionStringSetting by code.");

            // In programmatic mode, GetEngine(Setting) switches the shared provider factory to
            // that setting's provider on every call.
            if (mode == ConnStringMode.Programmatically)
                return DBEngineFactory.GetEngine(DBEngine.Setting);
            else
                return DBEngineFactory.GetEngine();
        }

        /// <summary>
        /// Factory method for create a Engine instance based on trx engine.
        /// </summary>
        /// <param name="trx">Instance that generate a Engine instance.</param>
        /// <returns>Engine instance.</returns>
        public static DBEngine GetInstance(IDbTransaction trx)
        {
            // Only MyDbTransaction wrappers handed out by an engine are accepted; a raw provider
            // transaction, or null, throws InvalidCastException.
            if (trx is MyDbTransaction)
                return DBEngineFactory.GetEngine(trx as MyDbTransaction);
            else
                throw new InvalidCastException("The parameter trx don't be cast to correct type.");
        }

        /// <summary>
        /// Create/initialize the fields ready to internal ExecuteNonQuery or ExecuteReader method.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="args"></param>
        private void Prepare(string sql, params object[] args)
        {
            // Cleared first so that parameters from an earlier statement on this reused command do
            // not carry over.
            this.Parameters.Clear();
            Configuration cfg = Configuration.Instance();

            // Without args the SQL is used unchanged and never passes through AppendFormat, so
            // literal braces in it cause no error.
            if (args.Length == 0)
            {
                this.CommandText = sql;
                return;
            }

            List<string> names = new List<string>();
            // Each arg index must appear in sql as {index}. For example, "WHERE A={0} AND B={1}"
            // with two args and prefix @ becomes "WHERE A=@0 AND B=@1", with parameters @0 and @1
            // added in order.
            for (int index = 0; index < args.Length; index++)
            {
                // An arg with no matching placeholder throws before its parameter is created.
                if (!sql.Contains("{" + index.ToString() + "}"))
                    throw new IndexOutOfRangeException("MyObject.Prepare(sql, args).\nÍndice do argumento inexistente na expressão sql.");

                IDbDataParameter param = this.command.CreateParameter();
                param.ParameterName = cfg.ParameterPrefix + index.ToString();
                // Parameter names get the same case transform as the SQL text, so the name placed
                // in the text still matches the collection entry after the CommandText setter
                // transforms that text.
                switch (cfg.Transform)
                {
                    case SqlCaseTransform.Upper:
                        param.ParameterName = param.ParameterName.ToUpper();
                        break;
                    case SqlCaseTransform.Lower:
                        param.ParameterName = param.ParameterName.ToLower();
                        break;
                }
                DefineParameter(param, args[index]);
                names.Add(param.ParameterName);
                command.Parameters.Add(param);
            }

            // AppendFormat writes the parameter names in place of the placeholders. A placeholder
            // beyond the arg count, or a stray brace, makes it throw, and the error is rethrown as
            // IndexOutOfRangeException.
            try
            {
                StringBuilder builder = new StringBuilder();
                this.CommandText = builder.AppendFormat(sql, names.ToArray()).ToString();
            }
            catch (Exception ex)
            {
                throw new IndexOutOfRangeException("MyObject.Prepare(sql, args).\n" + ex.Message, ex);
            }
        }

        #region ExecuteMethods
        /// <summary>
        /// Fill the table with database columns.
        /// </summary>
        /// <param name="table">DataTable instance.</param>
        public void FillSchema(DataTable table)
        {
            // Uses the command exactly as it stands, with the text and parameters from an earlier
            // call, through a provider data adapter that reads only column metadata into the
            // table. Any failure becomes InvalidProgramException.
            try
            {
                DbDataAdapter da = DBEngineFactory.Factory.CreateDataAdapter();
                da.SelectCommand = (DbCommand)this.command;
                da.SelectCommand.Prepare();
                da.FillSchema(table, SchemaType.Source);
            }
            catch (Exception ex)
            {

                throw new InvalidProgramException("Unable to get the table schema.", ex);
            }
        }

        /// <summary>
        /// Execute a scalar statement in database return a object with string, long or decimal type.
        /// </summary>
        /// <param name="sql">A valid SQL statement.</param>
        /// <param name="args">Args to be replaced, use {index} to specify the position in the sql statement.</param>
        /// <returns>A object that can be cast to string, long or decimal.</returns>
        public object ExecuteScalar(string sql, params object[] args)
        {
            try
            {
                this.Prepare(sql, args);
                return this.command.ExecuteScalar();
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        #region DataReader
        /// <summary>
        /// Execute a Read version of query.
        /// </summary>
        /// <param name="sql">A valid SQL select statement.</param>
        /// <param name="args">args with positions <index/> relatives in SQL.</param>
        /// <returns>A instance of DataReader.</returns>
        public IDataReader ExecuteReader(string sql, params object[] args)
        {
            // The returned reader stays tied to this engine's single command and connection.
            Prepare(sql, args);
            return this.ExecuteReader();
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// Execute queries that don't return any rows.
        /// </summary>
        /// <param name="sql">A valid SQL statement, with <index/> to substitution.</param>
        /// <param name="args">args with positions <index/> relatives in SQL.</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql, params object[] args)
        {
            this.Prepare(sql, args);
            return this.command.ExecuteNonQuery();
        }
        #endregion

        
        #endregion

        #region Standard database interaction
        /// <summary>
        /// Insert a instance on database.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="trx"></param>
        internal void Insert(MyObject instance, IDbTransaction trx)
        {
            // Refreshed before the write structure is built from the instance.
            instance.RefreshLastPersistence();
            // Setting Transaction through the property enlists the command and registers this
            // engine as transactional with DBEngineFactory.
            this.Transaction = trx;
            InternalObj io = InternalObjBuilder.GetWriteStructure(instance, DataOperations.Insert);
            InternalObjProcessor.Standardize(io, trx);
            // Sends one INSERT for each Table of the write structure, in its enumeration order,
            // and clears the parameters before each table.
            foreach (Table table in io)
            {
                StringBuilder builder = new StringBuilder();
                this.Parameters.Clear();
                StringBuilder fields = new StringBuilder();
                StringBuilder parameters = new StringBuilder();
                foreach (Field field in table)
                {
                    // The column list and the parameter list are built in step, comma-separated,
                    // so fields A then B give "A,B" and their two GetParameterName values in the
                    // same order.
                    fields.Append(fields.Length == 0 ? field.Name : "," + field.Name);
                    parameters.Append(parameters.Length == 0 ? field.GetParameterName() : "," + field.GetParameterName());
                    IDbDataParameter param = CreateParameter();
                    param.ParameterName = field.GetParameterName();

                    try
                    {
                        this.DefineParameter(param, field);
                        Parameters.Add(param);
                    }
                    catch (ArgumentException ex)
                    {
                        if (field.GetType() == typeof(bool))
                        {
                            field.Value = Convert.ToByte(field.Value);
                            this.DefineParameter(param, field);
                            Parameters.Add(param);
                        }
                        else
                            throw ex;
                    }
                }

                builder.AppendFormat("INSERT INTO {0}({1}) VALUES({2})", table.Name, fields.ToString(), parameters.ToString());
                this.CommandText = builder.ToString();
                this.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Base method for defining of parameter with a Field object.
        /// </summary>
        /// <param name="param">Parameter instance to be setted.</param>
        /// <param name="fItem">The Field instance containing the value.</param>
        private void DefineParameter(IDbDataParameter param, Field fItem)
        {
            // A null value becomes DBNull, so the provider sends SQL NULL.
            if (fItem.Value == null)
            {
                param.Value = DBNull.Value;
                return;
            }

            if (fItem.GetType().IsEnum)
            {
                Type t = Enum.GetUnderlyingType(fItem.GetType());
                fItem.Value = Convert.ChangeType(fItem.Value, t);
                param.Value = fItem.Value;
                return;
            }

            // A lazy reference is stored as its Guid in string form; the referenced object is not
            // loaded.
            if (Lazy.IsILazy(fItem.Value.GetType()))
            {
                param.Value = ((ILazy)fItem.Value).Id.ToString();
                return;                
            }

            // A referenced business object is stored as its Id string, so only its key goes into
            // the column.
            if (fItem.Value is IMyObject)
            {
                param.Value = ((IMyObject)fItem.Value).Id.ToString();
                return;
            }

            // An image is stored as a byte array in the image's own raw format.
            if(fItem.Value is Image)
            {
                if (fItem.Value != null)
                {
                    MemoryStream ms = new MemoryStream();
                    Image img = (Image)fItem.Value;
                    img.Save(ms, img.RawFormat);
                    param.Value = ms.ToArray();
                }
                else
                    param.Value = new byte[0];

                return;
            }

            // Any other value goes to the provider unchanged.
            param.Value = fItem.Value;
        }

        /// <summary>
        /// Base method for defining of parameter with a object value.
        /// </summary>
        /// <param name="param">Parameter instance to be setted.</param>
        /// <param name="value">Value instance to be setted.</param>
        private void DefineParameter(IDbDataParameter param, object value)
        {
            // Same mapping as the Field overload, except that an Image is not converted here and
            // passes through unchanged.
            if (value == null)
            {
                param.Value = DBNull.Value;
                return;
            }

            // An enum is sent as its underlying integral value; for example, an int-based member
            // whose value is 2 is sent as the int 2.
            if (value.GetType().IsEnum)
            {
                Type t = Enum.GetUnderlyingType(value.GetType());
                value = Convert.ChangeType(value, t);
                param.Value = value;
                return;
            }

            if (Lazy.IsILazy(value.GetType()))
            {
                param.Value = ((ILazy)value).Id.ToString();
                return;
            }

            if (value is IMyObject)
            {
                param.Value = ((IMyObject)value).Id.ToString();
                return;
            }

            param.Value = value;
        }

        /// <summary>
        /// Update a instance on database.
        /// </summary>
        /// <param name="instance">MyObject instance to be updated.</param>
        /// <param name="trx">Instance of current trx.</param>
        internal void Update(MyObject instance, IDbTransaction trx)
        {
            // The stamp read before the refresh is the one the row should still hold. It becomes
            // the LAST_PERSISTENCE_VERIFY condition, so a row changed since it was loaded is not
            // matched.
            DateTime currentLP = instance.LastPersistence;
            instance.RefreshLastPersistence();
            this.Transaction = trx;
            // getLP stays true until a field matching the last-persistence column is found. It is
            // never reset, so that field must appear in the first table processed, or the method
            // throws after that table.
            bool getLP = true;
            bool getId = false;

            InternalObj io = InternalObjBuilder.GetWriteStructure(instance, DataOperations.Insert);
            InternalObjProcessor.Standardize(io, trx);
            foreach (Table table in io)
            {
                Type type = instance.GetType();
                IdAttribute iAttr = IdAttribute.GetDefinedAttribute(type);
                LastPersistenceAttribute lpAttr = LastPersistenceAttribute.GetDefinedAttribute(type);
                // {2} is left in the WHERE text. It is replaced by the id field's parameter name
                // when that field is found; otherwise AppendFormat fills it with the separate ID2
                // parameter. With an id column ID and stamp column LP, the text ends as WHERE
                // ID=<id param> AND LP=<verify param>.
                StringBuilder sb = new StringBuilder("UPDATE {0} SET {1} WHERE " + iAttr.FieldName + "={2}");
                this.Parameters.Clear();
                StringBuilder fields = new StringBuilder();

                foreach (Field field in table)
                {
                    // Matches names ignoring case, and adds the check once, at the first matching
                    // field.
                    if (getLP && string.Equals(field.Name, lpAttr.FieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        Field fLPv = new Field("LAST_PERSISTENCE_VERIFY");
                        fLPv.Value = currentLP;
                        sb.AppendFormat(" AND {0}={1}", lpAttr.FieldName, fLPv.GetParameterName());

                        IDbDataParameter paramLPv = CreateParameter();
                        paramLPv.ParameterName = fLPv.GetParameterName();
                        paramLPv.Value = fLPv.Value;
                        Parameters.Add(paramLPv);
                        getLP = false;
                    }

                    if (!getId && string.Equals(field.Name, iAttr.FieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        sb.Replace("{2}", field.GetParameterName());
                        getId = !getId;
                    }

                    // Every field, the id and the stamp included, goes into the SET list, so the
                    // stamp is written with the refreshed value while the WHERE compares the old
                    // one.
                    fields.Append(fields.Length == 0 ? field.Name + "=" + field.GetParameterName() : "," + field.Name + "=" + field.GetParameterName());
                    IDbDataParameter param = CreateParameter();
                    param.ParameterName = field.GetParameterName();
                    this.DefineParameter(param, field);

                    Parameters.Add(param);
                }

                if (getLP)
                    throw new InvalidProgramException("The type " + instance.GetType().ToString() + " don't have a last_persistence field in your hierarchy. Only one is needed.");

                StringBuilder builder = new StringBuilder();
                // An extra parameter carrying Id as a string is always added; the text refers to
                // it only when no field matched the id column.
                IDbDataParameter idParam = CreateParameter();
                idParam.Value = instance.Id.ToString();
                idParam.ParameterName = (new Field("ID2")).GetParameterName();
                this.Parameters.Add(idParam);
                builder.AppendFormat(sb.ToString(), table.Name, fields.ToString(), idParam.ParameterName);
                this.CommandText = builder.ToString();

                Configuration cfg = Configuration.Instance();
                // For factory names containing "Oracle", the parameter named
                // :LAST_PERSISTENCE_VERIFY and the condition text that matches it are removed
                // before the statement runs.
                if (cfg.FactoryName.Contains("Oracle"))
                {
                    Parameters.Remove(this.Parameters[":LAST_PERSISTENCE_VERIFY"]);
                    CommandText = CommandText.Replace("AND LAST_PERSISTENCE=:LAST_PERSISTENCE_VERIFY", "");
                }

                // The affected-row count is discarded; a row whose stamp no longer matches is
                // simply not updated.
                this.ExecuteNonQuery();
                getId = !getId;
            }
        }

        /// <summary>
        /// Delete a instance on database.
        /// </summary>
        /// <param name="instance">MyObject instance to be updated.</param>
        /// <param name="trx">Instance of current trx.</param>
        internal void Delete(MyObject instance, IDbTransaction trx)
        {
            StringBuilder sb = new StringBuilder();
            this.Parameters.Clear();
            this.Transaction = trx;
            IDbDataParameter param = CreateParameter();
            // The id is sent in string form, under the parameter name that a Field called "ID"
            // produces.
            param.ParameterName = new Field("ID").GetParameterName();
            param.Value = instance.Id.ToString();
            this.Parameters.Add(param);
            Type t = instance.GetType();
            IdAttribute iAttr = IdAttribute.GetDefinedAttribute(t);
            Field field = InternalObjBuilder.CreateFieldToWrite(iAttr, t, instance, "id");
            // Format slots are {0} for the main table, {2} for the id column and {1} for the
            // parameter, giving DELETE FROM T WHERE ID=<param>. Only the type's main table is
            // targeted.
            sb.AppendFormat("DELETE FROM {0} WHERE {2}={1}", MetadataReader.ExtractMainTable(instance.GetType()), param.ParameterName, iAttr.FieldName);
            // The whole text, parameter name included, is upper-cased before the CommandText
            // setter applies the configured transform.
            this.CommandText = sb.ToString().ToUpper();
            this.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes all records in the sub-type segment of mytype hierarchy.
        /// </summary>
        /// <param name="type">Sub-type to have the data erased.</param>
        #region DeleteAll
        [System.Diagnostics.Conditional("DEBUG")]
        public void DeleteAll(Type type)
        {
            // Because of the Conditional("DEBUG") attribute, calls are dropped unless the calling
            // code is compiled with DEBUG defined. The type must derive from MyObject.
            if (!type.IsSubclassOf(typeof(MyObject)))
                throw new ArgumentException("DBEngine.DeleteAll().Type passed don't be a subclass of MyObject.");

            try
            {
                StringBuilder sb;
                // Deletes every row of each table that GetSignTables returns, one statement per
                // table. A failure stops the loop with the earlier deletes already run, and is
                // wrapped in InvalidOperationException.
                foreach (string table in MetadataReader.GetSignTables(type))
                {
                    sb = new StringBuilder("DELETE FROM " + table);
                    this.CommandText = sb.ToString();
                    ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("DBEngine.DeleteAll().", ex);
            }
        }
        #endregion
        #endregion

        #region IDbConnection members            
        /// <summary>
        /// Disposes the command first, then closes and disposes the connection while ignoring
        /// errors from that step.
        /// </summary>
        public void Dispose()
        {
            command.Dispose();
            try
            {
                conn.Close();
                conn.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Starts a provider transaction, wraps it in MyDbTransaction, keeps the wrapper in trx and
        /// hooks its Concluded event. The command is not enlisted here; it joins the transaction
        /// only when the transaction is assigned through Transaction, as Insert, Update and Delete
        /// do.
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            GC.KeepAlive(trx);
            MyDbTransaction trans = new MyDbTransaction(conn.BeginTransaction(il));
            GC.KeepAlive(trans);
            trx = new WeakReference<MyDbTransaction>(trans);
            trans.Concluded += new EventHandler(Target_Concluded);
            return trans;
        }

        /// <summary>
        /// Raised by the wrapper when it concludes; afterwards the Transaction getter returns null.
        /// </summary>
        private void Target_Concluded(object sender, EventArgs e)
        {
            trx = null;
        }

        /// <summary>
        /// Same as the overload above, with the provider's default isolation level.
        /// </summary>
        public IDbTransaction BeginTransaction()
        {
            GC.KeepAlive(trx);
            MyDbTransaction trans = new MyDbTransaction(conn.BeginTransaction());
            GC.KeepAlive(trans);
            trx = new WeakReference<MyDbTransaction>(trans);
            trans.Concluded += new EventHandler(Target_Concluded);
            return trans as IDbTransaction;
        }

        /// <summary>
        /// Obsolete as an error: direct calls do not compile, and a call through IDbConnection does
        /// nothing.
        /// </summary>
        [Obsolete("This method cannot be invoked, the database selection stay in the config file.", true)]
        public void ChangeDatabase(string databaseName)
        {
        }

        public void Close()
        {
            conn.Close();
        }

        /// <summary>
        /// The setter always throws; the connection string is the one the factory assigned when it
        /// created the connection.
        /// </summary>
        public string ConnectionString
        {
            set
            {
                throw new Exception("The property is readonly.");
            }
            get
            {
                return conn.ConnectionString;
            }
        }

        public int ConnectionTimeout
        {
            get { return conn.ConnectionTimeout; }
        }

        /// <summary>
        /// Returns a new command, separate from the engine's own, so it gets none of the engine's
        /// case transform, Prepare handling or transaction.
        /// </summary>
        public IDbCommand CreateCommand()
        {
            return conn.CreateCommand();
        }

        public string Database
        {
            get { return conn.Database; }
        }

        public void Open()
        {
            conn.Open();
        }

        public ConnectionState State
        {
            get { return conn.State; }
        }

        #endregion

        #region IDbCommand members

        public void Cancel()
        {
            command.Cancel();
        }

        public string CommandText
        {
            get
            {
                return command.CommandText;
            }
            set
            {
                // The transform applies to the whole text, string literals included; with Upper,
                // "select * from t where n='a'" is stored as "SELECT * FROM T WHERE N='A'". A null
                // value throws under Upper or Lower.
                Configuration cfg = Configuration.Instance();
                switch (cfg.Transform)
                {
                    case SqlCaseTransform.Upper:
                        command.CommandText = value.ToUpper();
                        break;
                    case SqlCaseTransform.Lower:
                        command.CommandText = value.ToLower();
                        break;
                    default:
                        command.CommandText = value;
                        break;
                }
            }
        }

        public int CommandTimeout
        {
            get
            {
                return command.CommandTimeout;
            }
            set
            {
                command.CommandTimeout = value;
            }
        }

        public System.Data.CommandType CommandType
        {
            get
            {
                return command.CommandType;
            }
            set
            {
                command.CommandType = value;
            }
        }

        /// <summary>
        /// The getter returns the engine itself rather than the inner connection, so callers keep
        /// going through the engine; the DBEngine(DBEngine) constructor relies on this.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return this;
            }
            set
            {
                // A DBEngine value is unwrapped to its inner DbConnection; any other connection is
                // stored as it is.
                if (value is DBEngine)
                {
                    conn = (DbConnection)((DBEngine)value).InnerConnection;
                }
                else
                {
                    conn = value;
                }
            }
        }

        public IDbDataParameter CreateParameter()
        {
            return command.CreateParameter();
        }

        /// <summary>
        /// The parameterless execute methods run the command as it stands, without Prepare. Insert,
        /// Update and Delete set the text and parameters first and then call them.
        /// </summary>
        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return command.ExecuteReader(behavior);
        }

        public IDataReader ExecuteReader()
        {
            return command.ExecuteReader();
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }

        /// <summary>
        /// This is the live collection of the single command.
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get { return command.Parameters; }
        }

        public void Prepare()
        {
            command.Prepare();
        }

        public IDbTransaction Transaction
        {
            get
            {
                GC.KeepAlive(trx);
                // The wrapper is returned only while trx still has a target; after Concluded sets
                // trx to null, the getter returns null.
                if (trx != null && trx.IsAlive)
                    return trx.Target;
                else
                    return null;
            }
            set
            {
                // A MyDbTransaction is unwrapped so the command receives the provider transaction.
                // Any other value is enlisted directly and wrapped in a new MyDbTransaction, so
                // the engine always tracks a wrapper.
                if (value is MyDbTransaction)
                {
                    command.Transaction = (value as MyDbTransaction).InnerTransaction;
                    trx = new WeakReference<MyDbTransaction>(value as MyDbTransaction);
                }
                else
                {
                    command.Transaction = value;
                    trx = new WeakReference<MyDbTransaction>(new MyDbTransaction(value));
                }
                // Target_Concluded is subscribed on every assignment, so trx is cleared when the
                // wrapper concludes. DBEngineFactory is then told that this engine is
                // transactional.
                trx.Target.Concluded += new EventHandler(Target_Concluded);
                DBEngineFactory.DefineTransactional(this);
            }
        }
        public UpdateRowSource UpdatedRowSource
        {
            get
            {
                return command.UpdatedRowSource;
            }
            set
            {
                command.UpdatedRowSource = value;
            }
        }

        #endregion
    }
}

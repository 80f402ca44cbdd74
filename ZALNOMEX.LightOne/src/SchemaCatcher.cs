/*
 * Loads the column schema of a database table into a DataTable by running FillSchema on a query
 * for that table, and stores the result in SchemaCache. Both overloads return the cached table
 * when SchemaCache already holds the name. Any failure after the null check is wrapped in an
 * InvalidExpressionException that names the table.
 */
using System;
using System.Text;
using ZALNOMEX.LightOne.Data;
using System.Data;
using ZALNOMEX.LightOne.Cache;

namespace ZALNOMEX.LightOne
{
    internal sealed class SchemaCatcher
    {
        private SchemaCatcher() { }

        public static DataTable GetTableSchema(String tableName)
        {
            // This check runs before the try, so a null name is not wrapped in
            // InvalidExpressionException.
            if (tableName == null)
                throw new ArgumentNullException("tableName");
                
            SchemaCache cache = new SchemaCache();
            if (cache.ContainsKey(tableName))
                return cache[tableName];

            try
            {
                DBEngine eng = DBEngine.GetInstance();
                // Here the table name goes into the query unquoted, unlike the quoted fallback in
                // the transaction overload.
                eng.CommandText = new StringBuilder().AppendFormat("SELECT * FROM {0}", tableName).ToString();

                DataTable schema = new DataTable(tableName);
                eng.FillSchema(schema);

                cache.Add(schema);


                 return schema;
            }
            catch (Exception e)
            {
                throw new InvalidExpressionException(new StringBuilder().AppendFormat("A tabela {0} não pode ser selecionada.", tableName).ToString(), e);
            }
        }
        
        public static DataTable GetTableSchema(IDbTransaction trx, String tableName)
        {
            if (tableName == null)
                throw new ArgumentNullException("SchemaCatcher.GetTableSchema");

            SchemaCache cache = new SchemaCache();
            if (cache.ContainsKey(tableName))
                return cache[tableName];

            try
            {
                DBEngine eng = DBEngine.GetInstance(trx);
                
                try
                {
                    // TableDirect is tried first. If setting it raises ArgumentException, the code
                    // falls back to a SELECT with the name wrapped in the configured quote
                    // characters.
                    eng.CommandText = tableName;
                    eng.CommandType = CommandType.TableDirect;
                }
                catch (ArgumentException)
                {
                    Configuration config = Configuration.Instance();

                    eng.CommandText = new StringBuilder().AppendFormat("SELECT * FROM {0}{1}{2}", config.QuoteStart, tableName, config.QuoteEnd).ToString();
                    eng.CommandType = CommandType.Text;
                }

                DataTable schema = new DataTable(tableName);
                eng.FillSchema(schema);

                cache.Add(schema);

                return schema;
            }
            catch(Exception e)
            {
                throw new InvalidExpressionException(new StringBuilder().AppendFormat("A tabela {0} não pode ser selecionada.", tableName).ToString(), e);
            }
        }
    }
}

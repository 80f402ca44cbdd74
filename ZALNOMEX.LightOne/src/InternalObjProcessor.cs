/*
 * Prepares an InternalObj for database work in two ways. Standardize walks each table, gets its
 * column schema through SchemaCatcher, and rewrites each field in place to fit its column:
 * nullability, string length, object references and nulls. BuildSelectQuery turns the list of
 * tables into one SELECT that joins them on their first fields and filters by the id parameter,
 * caching the text per type in SelectQueryCache. Field rewriting and query building each run under
 * their own static Mutex, so two threads cannot do either at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALNOMEX.LightOne.Cache;
using System.Data;
using ZALNOMEX.LightOne.Data;
using System.Threading;

namespace ZALNOMEX.LightOne
{
    internal static class InternalObjProcessor
    {
        #region Threading

        private static Mutex buildMutex;
        private static Mutex standardizeMutex;

        static InternalObjProcessor()
        {
            buildMutex = new Mutex();
            standardizeMutex = new Mutex();
        }

        #endregion

        #region Standardize

        /// <summary>
        /// Padroniza todos os <c>value</c> de cada <c>field</c> de cada <c>table</c> do <c>item</c>, e seus sub-itens.
        /// </summary>
        /// <param name="item">Estrutura interna</param>
        public static void Standardize(InternalObj item)
        {
            DataTable schema;
            foreach (Table table in item)
            {
                schema = SchemaCatcher.GetTableSchema(table.Name);
                Standardize(schema, table);
            }
        }

        public static void Standardize(InternalObj item, IDbTransaction trx)
        {
            DataTable schema;
            foreach (Table table in item)
            {
                schema = SchemaCatcher.GetTableSchema(trx, table.Name);
                Standardize(schema, table);
            }
        }

        private static void Standardize(DataTable schema, Table item)
        {
            try
            {
                standardizeMutex.WaitOne();

                DataColumn dc;
                foreach (Field field in item)
                {
                    try
                    {
                        // A column absent from schema leaves dc null. That only raises the
                        // NullReferenceException handled below when dc is read, which happens when
                        // the field does not yet allow null or holds a string.
                        dc = schema.Columns[field.Name];
                        // AllowNull can only be widened from the schema: a field already marked
                        // nullable stays nullable even if the column forbids nulls.
                        if (!field.AllowNull)
                            field.AllowNull = dc.AllowDBNull;

                        if (!field.AllowNull && field.Value == null)
                            throw new ConstraintException("The field " + field.Name + " cannot be null");

                        if (field.Value != null)
                        {
                            if (field.Value is String)
                            {
                                // The length is capped at the column's MaxLength. For example,
                                // with Lenght -1 and MaxLength 10, Lenght becomes 10 and a
                                // 12-character value is cut to its first 10 characters. A
                                // MaxLength of -1 sets Lenght to -1, so nothing is cut.
                                if (field.Lenght == -1 || (field.Lenght > -1 && field.Lenght > dc.MaxLength))
                                    field.Lenght = dc.MaxLength;

                                if (field.Lenght > -1 && ((String)field.Value).Length > field.Lenght)
                                    field.Value = ((String)field.Value).Substring(0, field.Lenght);
                            }
                            else if (field.Value is MyObject)
                                field.Value = ((MyObject)field.Value).Id;
                        }
                        else if (field.Value == null)
                            field.Value = DBNull.Value;
                    }
                    catch (System.Data.ConstraintException ex)
                    {
                        // Constraint violations pass out unchanged, because this catch comes
                        // before the general handler that would otherwise wrap them.
                        throw ex;
                    }
                    catch (NullReferenceException ex)
                    {
                        // Rewrapped to name the field and the table, on the reading that a null
                        // dereference here comes from a failed column lookup.
                        throw new NullReferenceException("InternalObjProcessor.Standardize().\n"
                            + "The field '" + field.Name + "' don't exist in a database table '" + schema.TableName + "'."
                            , ex);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("InternalObjProcessor.Standardize().\n"
                            + ex.Message, ex);
                    }
                }
            }
            finally 
            {
                standardizeMutex.ReleaseMutex();
            }
        }

        #endregion

        #region MakeSelectQuery

        private static bool IsIn<T>(Type type)
        {
            return type == typeof(T);
        }

        /// <summary>
        /// Constrói a query de seleção necessária para converter o objeto de <c>classe</c> para a estrutura respectiva com seus valores respectivos
        /// </summary>
        /// <param name="structure">Estrutura do qual a query deve ser construída</param>
        /// <returns>Retorna a query necessária para selecionar o objeto respectivo à <c>classe</c></returns>
        public static StringBuilder BuildSelectQuery(InternalObj structure)
        {
            try
            {
                // The cache check and the Add below both run inside this mutex, so two threads
                // cannot both miss and then add the same key, which Add would reject.
                buildMutex.WaitOne();

                Configuration config = Configuration.Instance();

                SelectQueryCache cache = SelectQueryCache.Instance();
                // A hit returns the cached StringBuilder itself, not a copy.
                if (cache.Contains(structure.Type.FullName))
                    return cache[structure.Type.FullName];

                String quoteStart = config.QuoteStart;
                String quoteEnd = config.QuoteEnd;

                StringBuilder previousTableKey = new StringBuilder();

                // Placeholders are filled one table at a time. Each replacement puts its
                // placeholder back until the last table or field, so later passes append after it.
                StringBuilder query = new StringBuilder("SELECT {FIELD} FROM {TABLE} WHERE {PRIMARY_CLAUSULE}{CLAUSULE}");
                for (Int32 k = 0; k < structure.Count; k++)
                {
                    query.Replace("{TABLE}", quoteStart + structure[k].Name + quoteEnd + (k < structure.Count - 1 ? ", {TABLE}" : "{TABLE}"));
                    if (k == 0)
                        query.Replace("{PRIMARY_CLAUSULE}", quoteStart + structure[k].Name + quoteEnd + "." + quoteStart + structure[k][0] + quoteEnd + "={0}");

                    // With tables A, B and C whose first fields are a, b and c, the WHERE grows to
                    // A.a={0} AND A.a=B.b AND B.b=C.c (quotes omitted), so each table joins the
                    // one before it on its first field.
                    if (structure.Count > 1)
                    {
                        switch (k)
                        {
                            case 0:
                                query.Replace("{CLAUSULE}", " AND " + quoteStart + structure[k].Name + quoteEnd + "." + quoteStart + structure[k][0].Name + quoteEnd + "={CLAUSULE}");
                                break;
                            case 1:
                                previousTableKey.AppendFormat("{0}" + structure[k].Name + "{1}.{0}{2}{1}", quoteStart, quoteEnd, structure[k][0].Name);
                                query.Replace("{CLAUSULE}", previousTableKey.ToString() + "{CLAUSULE}");
                                break;
                            default:
                                query.Replace("{CLAUSULE}", " AND " + previousTableKey.ToString() + "=" + quoteStart + structure[k].Name + quoteEnd + "." + quoteStart + structure[k][0].Name + quoteEnd + "{CLAUSULE}");

                                previousTableKey = new StringBuilder(quoteStart + structure[k].Name + quoteEnd + "." + quoteStart + structure[k][0].Name + quoteEnd);
                                break;
                        }
                    }

                    // Tables after the first skip positions 0 and 1, the Global.ID and
                    // Global.CLASS_NAME indexes, so only the first table supplies those columns.
                    Int32 begin = k == 0 ? 0 : 2;
                    for (Int32 j = begin; j < structure[k].Count; j++)
                        query.Replace("{FIELD}", quoteStart + structure[k].Name + quoteEnd + "." + quoteStart + structure[k][j].Name + quoteEnd + (k == structure.Count - 1 && j == structure[k].Count - 1 ? "{FIELD}" : ", {FIELD}"));
                }

                query.Replace(", {FIELD}", ""); // the last table may have no field of its own
                query.Replace("{FIELD}", ""); query.Replace("{TABLE}", ""); query.Replace("{CLAUSULE}", "");
                // {0} becomes the parameter name of the first table's id field. This needs at
                // least one table, because structure[0] is read here.
                query.Replace("{0}", structure[0][Global.ID].GetParameterName());

                lock (cache)
                    cache.Add(new KeyValuePair<String, StringBuilder>(structure.Type.FullName, query));

                return query;
            }
            finally
            {
                buildMutex.ReleaseMutex();
            }
        }
        #endregion
    }
}

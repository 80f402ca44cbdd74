/*
 * Flattens the fields of every table in an InternalObj into one dictionary keyed by field name. If
 * two tables share a column name, the constructor throws ArgumentException. Looking up an unknown
 * name throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne
{
    internal sealed class DirectFieldMapper
    {
        private Dictionary<String, Field> fields;
        public DirectFieldMapper(InternalObj toMaping)
        {
            fields = new Dictionary<string, Field>();

            foreach (Table table in toMaping)
            {
                foreach (Field field in table)
                {
                    fields.Add(field.Name, field);
                }
            }
        }
        [IndexerName("GetItem")]
        public Field this[String name]
        {
            get
            {
                return this.fields[name];
            }
        }
    }
}

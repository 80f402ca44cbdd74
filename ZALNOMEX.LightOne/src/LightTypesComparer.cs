using System;
using System.Collections.Generic;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Compara os tipos e notifica se eles são <code>equals</code> ou <code>not equals</code>
    /// </summary>
    internal sealed class LightTypesComparer : IComparer<Type>
    {
        /// <summary>
        /// Compara dois tipos e notifica se eles são <code>equals</code> ou <code>not equals</code>
        /// </summary>
        /// <param name="x">Type A</param>
        /// <param name="y">Type B</param>
        /// <returns>
        /// 0 caso seja equal<para />
        /// -1 caso as tabelas sejam diferentes<para />
        /// -2 caso não exista a mesma número de campos<para />
        /// -3 caso um ou mais campos não corresponda</returns>
        public int Compare(Type x, Type y)
        {
            List<string> tablesX = new List<string>();
            tablesX.AddRange(MetadataReader.ExtractTables(x));

            List<string> tablesY = new List<string>();
            tablesY.AddRange(MetadataReader.ExtractTables(y));

            if (tablesX[tablesX.Count - 1] == tablesY[tablesY.Count - 1])
            {
                tablesX.Clear();
                tablesY.Clear();

                tablesX.AddRange(MetadataReader.ExtractAllFieldsOnHyerarchy(x));
                tablesY.AddRange(MetadataReader.ExtractAllFieldsOnHyerarchy(y));

                if (tablesX.Count == tablesY.Count)
                {
                    foreach (String s in tablesX)
                        if (!tablesY.Contains(s))
                            return -3;
                }
                else
                    return -2;
            }
            else
                return -1;

            return 0;
        }
    }
}

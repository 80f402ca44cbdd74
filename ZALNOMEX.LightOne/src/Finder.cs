using System;
using ZALNOMEX.LightOne.Cache;
using ZALNOMEX.LightOne.Data;
using System.Reflection;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Linq;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Provides means fo find objects on database by ther ClassName and Id properties.
    /// </summary>
    internal sealed class Finder
    {
        static object locker;

        /// <summary>
        /// Static class initializer.
        /// </summary>
        static Finder()
        {
            locker = new Object();
        }

        internal Finder() { }

        /// <summary>
        /// Seek on database server by a MyObject with the informed Id.
        /// </summary>
        /// <param name="type">Type to seek.</param>
        /// <param name="id">Id of the object to seek.</param>
        /// <returns>Returns the MyObject if found it or null.</returns>
        internal MyObject FindById(Type type, Guid id, IDbTransaction trx)
        {
            MyObjectsCache mocache = new MyObjectsCache(trx);

            MyObject cached;
            lock (locker) cached = mocache[id];

            if (cached == null)
            {
                MyObject.VerifyIsIMyObject(type);
                /*
                 * Builds the read structure with the hyerarchy of type using selects.
                 */
                InternalObj objModel = null;
                if (type == typeof(MyObject))
                {
                    lock (locker) type = MetadataReader.GetRealTypeOf(type, id, trx);
                    return new Finder().FindById(type, id, trx); //Recursivity to asure that if in some model the programmer use the direct instancesiation of MyObject the main classes still persists.
                }
                objModel = InternalObjBuilder.GetReadStructure(type, DataOperations.Select);
                /*
                 * Builds the query to the read operations. 
                 */
                StringBuilder query = InternalObjProcessor.BuildSelectQuery(objModel);
                /*
                 * Initializes the command object and parameters the id of the searching object.
                 */
                DBEngine cmd = DBEngine.GetInstance(trx);
                IDataParameter prmId = cmd.CreateParameter();
                prmId.ParameterName = objModel[0][Global.ID].GetParameterName();
                prmId.Value = id.ToString();
                cmd.Parameters.Add(prmId);
                cmd.CommandText = query.ToString();
                try
                {
                    lock (locker)
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            for (int i = 0; i < objModel.Count; i++)
                                foreach (Field item in objModel[i])
                                    objModel[i][item.Name].Value = reader[item.Name];
                        }
                        else
                            return null;
                    }
                    TypesPool appTypes = new TypesPool();
                    LightTypesComparer comparer = new LightTypesComparer();
                    MyObject obj;
                    /*
                     * Checks if the Type is complaint
                     */
                    if (objModel[0][Global.CLASS_NAME].Value.ToString() == type.FullName || comparer.Compare(type, appTypes[objModel[0][Global.CLASS_NAME].Value.ToString()]) == 0)
                    {
                        type = appTypes[objModel[0][Global.CLASS_NAME].Value.ToString()];//Recovers the real type.

                        ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        ConstructorInfo constructor = constructors.Where(c => c.GetParameters().Count() == 0).FirstOrDefault();
                        if (constructor == null)
                            throw new InvalidProgramException(String.Format("The type {0} has no default void constructor public, internal or private.", type.Name));
                        obj = constructor.Invoke(null) as MyObject;
                        obj.Id = id;
                        mocache.Add(obj);
                        objModel.SuppressKeyOnDependantTables();
                        obj.CallOnLoading(trx);
                        objModel.SetValuesToInstance(obj, trx);
                        obj.CallOnLoaded(trx);
                    }
                    else
                    {
                        Finder finder = new Finder();
                        return finder.FindById(appTypes[objModel[0][Global.CLASS_NAME].Value.ToString()], id, trx);
                    }
                    return obj;
                }
                catch (ArgumentException exc)
                {
                    throw exc;
                }
                catch (DbException exc)
                {
                    throw new InvalidExpressionException("Revise your sql expression. " + exc.Message, exc);
                }
                catch (InvalidProgramException exc)
                {
                    throw exc;
                }
                catch (Exception exc)
                {
                    throw new InvalidProgramException("LightOne is unable to load the object typed as: " + objModel.Type.FullName + " .", exc);
                }
            }
            else
                return cached;
        }
    }
}

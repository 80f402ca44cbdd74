/*
 * Defines the helpers and mapped models that the test classes share. Db runs one-off SQL, opening
 * and disposing a new engine for each call. The models are a person with an employee subclass, a
 * note with a select-only column and a suppressed property, a four-level animal chain keyed by
 * code, and a cached item with a two-second lifetime. Each model re-declares the base Save, Load
 * or Delete with new so the tests can call them directly.
 */
using System;
using System.Data;
using ZALNOMEX.LightOne.Cache;
using ZALNOMEX.LightOne.ComponentModel;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    static class Db
    {
        public static object Scalar(string sql, params object[] args)
        {
            using (DBEngine dbe = DBEngine.GetInstance())
                return dbe.ExecuteScalar(sql, args);
        }

        public static long Count(string table, Guid id)
        {
            // The table name is concatenated into the SQL, while the id goes through the {0}
            // parameter as a string.
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + table + " WHERE id = {0}", id.ToString()));
        }
    }

    public enum Level
    {
        /// <summary>
        /// Junior is stored as 1 and Senior as 2, the numbers that tests write and compare in raw
        /// SQL.
        /// </summary>
        [EnumDescription("Junior")]
        Junior = 1,
        Senior = 2
    }

    [DBTable("person")]
    public class Person : MyObject<Person>, ISave<Person>, ILoad<Person>, IDelete<Person>
    {
        public Person() { }
        public Person(Guid id) : base(id) { }

        /// <summary>
        /// Stored always gives Level.Junior, which lets FindBySql tests tell it apart from a senior
        /// with the same name.
        /// </summary>
        public static Person Stored(string name)
        {
            var person = new Person { Name = name, Level = Level.Junior };
            person.Save();
            return person;
        }

        [DBField("name")] public string Name { get; set; }
        [DBField("salary")] public decimal Salary { get; set; }
        [DBField("level")] public Level Level { get; set; }
        [DBField("grade")] public Level? Grade { get; set; }
        [DBField("age")] public int? Age { get; set; }
        [DBField("mentor_id")] public Person Mentor { get; set; }
        /// <summary>
        /// Unlike Mentor, Buddy is kept behind Lazy&lt;Person&gt;; tests reach its Id directly and
        /// its value through a conversion.
        /// </summary>
        [DBField("buddy_id")] public Lazy<Person> Buddy { get; set; }

        public new void Save() { base.Save(); }
        public new void Save(IDbTransaction trx) { base.Save(trx); }
        public new void Load() { base.Load(); }
        public new void Load(IDbTransaction trx) { base.Load(trx); }
        public new void Delete() { base.Delete(); }
        public new void Delete(IDbTransaction trx) { base.Delete(trx); }
    }

    /// <summary>
    /// A saved employee writes rows to both person and employee under one id, and its class_name is
    /// the Employee type.
    /// </summary>
    [DBTable("employee")]
    public class Employee : Person
    {
        [DBField("company")] public string Company { get; set; }
        [DBField("supervisor_id")] public Person Supervisor { get; set; }
    }

    [DBTable("note")]
    public class Note : MyDataObject<Note>, ISave<Note>, ILoad<Note>
    {
        [DBField("text")] public string Text { get; set; }
        [DBField("author")] [SupressNotifyPropertyChange] public string Author { get; set; }
        /// <summary>
        /// Select-only: the column is read but not written, so a Revision set in code does not
        /// reach the database.
        /// </summary>
        [DBField("revision", DataOperations = DataOperations.Select)] public int Revision { get; set; }

        public new void Save() { base.Save(); }
        public new void Save(IDbTransaction trx) { base.Save(trx); }
        public new void Load() { base.Load(); }
        public new void Load(IDbTransaction trx) { base.Load(trx); }
    }

    // Four tables keyed by "code": the select joins each table to the one before it.
    [Id("code")]
    [DBTable("animal")]
    public class Animal : MyObject<Animal>, ISave<Animal>
    {
        [DBField("name")] public string Name { get; set; }

        public new void Save() { base.Save(); }
        public new void Save(IDbTransaction trx) { base.Save(trx); }
    }

    /// <summary>
    /// Each subclass adds its own table, so a Puppy spans animal, mammal, dog and puppy.
    /// </summary>
    [DBTable("mammal")] public class Mammal : Animal { }
    [DBTable("dog")] public class Dog : Mammal { }
    [DBTable("puppy")] public class Puppy : Dog { }

    /// <summary>
    /// A LifeTime of 2 is what the cache test waits out with its three-second sleep.
    /// </summary>
    [Cacheable(LifeTime = 2)]
    [DBTable("cached_item")]
    public class CachedItem : MyObject<CachedItem>, ISave<CachedItem>
    {
        [DBField("name")] public string Name { get; set; }

        public new void Save() { base.Save(); }
        public new void Save(IDbTransaction trx) { base.Save(trx); }
    }
}

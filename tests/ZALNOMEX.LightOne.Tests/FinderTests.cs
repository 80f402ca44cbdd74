/*
 * Checks the finders of MyObject and MyObject<T>: lookup by id, by an array of ids, by SQL and
 * over all rows, with and without transactions, plus SQL built by Oquery. Employees are inserted
 * by plain SQL into both the person and employee tables, so a find has to read them from the
 * database. The assertions expect a base-type find to return the stored subclass with every kind
 * of mapped member filled in.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    public class FinderTests
    {
        // An employee written by plain SQL, so that the first find reads it from the database.
        static Guid InsertEmployee(string name, Person mentor, Person buddy, Person supervisor = null)
        {
            Guid id = Guid.NewGuid();
            // class_name records the concrete type. Level 2 and grade 1 should read back as
            // Level.Senior and Level.Junior.
            Db.Scalar("INSERT INTO person (id, class_name, last_persistence, name, salary, level, grade, mentor_id, buddy_id) " +
                "VALUES ({0}, {1}, NOW(6), {2}, 99.99, 2, 1, {3}, {4})", id.ToString(), typeof(Employee).FullName, name,
                mentor.Id.ToString(), buddy.Id.ToString());
            // The employee row reuses the person id, and a missing supervisor is sent as a null
            // parameter.
            Db.Scalar("INSERT INTO employee (id, class_name, company, supervisor_id) VALUES ({0}, {1}, 'ACME', {2})", id.ToString(),
                typeof(Employee).FullName, supervisor == null ? null : supervisor.Id.ToString());
            return id;
        }

        [Fact]
        public void TypedFindByIdReadsEveryKindOfMember()
        {
            Person mentor = Person.Stored("Mentor"), buddy = Person.Stored("Buddy"), boss = Person.Stored("Boss");
            Guid id = InsertEmployee("Typed", mentor, buddy, boss);

            // Although the finder is typed for Person, the class_name stored in the row is
            // expected to make it return an Employee.
            var found = Assert.IsType<Employee>(MyObject<Person>.FindById(id));

            Assert.Equal(new object[] { "Typed", 99.99M, Level.Senior, Level.Junior, "Mentor", "ACME", "Boss" },
                new object[] { found.Name, found.Salary, found.Level, found.Grade, found.Mentor.Name, found.Company, found.Supervisor.Name });
            // References at both levels of the hierarchy load at once; a single find can pass by chance.
            for (int i = 0; i < 10; i++)
            {
                var other = (Employee)MyObject<Person>.FindById(InsertEmployee("Typed", mentor, buddy, boss));
                Assert.Equal(new[] { "Mentor", "Boss" }, new[] { other.Mentor?.Name, other.Supervisor?.Name });
            }
            // Buddy is a Lazy<Person>. The assignments below rely on implicit conversions from
            // Lazy<Person> to Person and back.
            Assert.Equal(buddy.Id, found.Buddy.Id);
            Person buddyValue = found.Buddy;
            Assert.Equal("Buddy", buddyValue.Name);
            Lazy<Person> lazy = mentor;
            Assert.Equal(mentor.Id, lazy.Id);
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDbTransaction trx = dbe.BeginTransaction())
            {
                // The transaction overload is also expected to return the subclass. The
                // transaction is committed before it is disposed.
                Assert.Equal("Typed", Assert.IsType<Employee>(MyObject<Person>.FindById(trx, id)).Name);
                trx.Commit();
            }
            // The names come back in the order the ids were given, not in table order.
            Assert.Equal(new[] { "Mentor", "Typed" }, MyObject<Person>.EnumerableFindById(new[] { mentor.Id, id }).Select(p => p.Name));

            var puppy = new Puppy { Name = "Rex" };
            puppy.Save();
            // Bumping last_persistence is the same step the cache test uses to force a database
            // read, here through the four tables keyed by code.
            Db.Scalar("UPDATE animal SET last_persistence = last_persistence + INTERVAL 1 SECOND WHERE code = {0}", puppy.Id.ToString());
            Assert.Equal("Rex", MyObject<Puppy>.FindById(puppy.Id).Name);
        }

        [Fact]
        public void UntypedFindByIdReturnsTheRealClass()
        {
            Person mentor = Person.Stored("Mentor"), buddy = Person.Stored("Buddy");
            Guid id = InsertEmployee("Untyped", mentor, buddy);

            // The untyped finder is likewise expected to resolve the real class from class_name.
            var found = Assert.IsType<Employee>(MyObject.FindById(id));

            Assert.Equal("Untyped", found.Name);
            Assert.IsType<Employee>(MyObject.FindById(new[] { id })[0]);
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDbTransaction trx = dbe.BeginTransaction())
            {
                // A plain person row is expected to come back as Person, not as a subclass.
                Assert.IsType<Person>(MyObject.FindById(trx, mentor.Id));
                trx.Commit();
            }
        }

        [Fact]
        public void FindAllOfABaseClassReturnsSubclassObjects()
        {
            Person person = Person.Stored("Base");
            var employee = new Employee { Name = "Sub" };
            employee.Save();

            Person[] all = MyObject<Person>.FindAll();

            Assert.Contains(all, p => p.Id == person.Id);
            Assert.IsType<Employee>(all.Single(p => p.Id == employee.Id));
            Assert.Contains(MyObject<Employee>.EnumerableFindAll(), p => p.Id == employee.Id);
        }

        [Fact]
        public void FindBySqlSendsEachPlaceholderAsAParameter()
        {
            // The 32-character N form is cut to 20 characters to fit the name column's length of
            // 20. Being unique, it keeps other tests' rows out of the match.
            string name = Guid.NewGuid().ToString("N").Substring(0, 20);
            Person junior = Person.Stored(name), senior = new Person { Name = name, Level = Level.Senior };
            senior.Save();
            const string sql = "SELECT id, class_name FROM person WHERE name = {0} AND level = {1}";

            // Level.Senior is passed as a parameter matching level 2, so only the senior of the
            // two same-named people is found.
            Assert.Equal(new[] { senior.Id }, MyObject<Person>.FindBySql(sql, name, Level.Senior).Select(p => p.Id));
            Assert.Equal(new[] { junior.Id }, MyObject<Person>.EnumerableFindBySql(sql, name, Level.Junior).Select(p => p.Id));
            // Each enumeration gives its connection back.
            Func<long> connections = () => Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'lightone'"));
            // Counts open connections for the lightone user before the five lazy enumerations
            // below.
            long before = connections();
            for (int i = 0; i < 5; i++)
                MyObject<Person>.EnumerableFindBySql(sql, name, Level.Junior).ToList();
            // Five full enumerations must add fewer than three connections, which shows each
            // iterator releases its connection when it finishes.
            Assert.True(connections() < before + 3);
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDbTransaction trx = dbe.BeginTransaction())
            {
                // The transaction overload of FindBySql must find the same senior person.
                Assert.Equal(new[] { senior.Id }, MyObject<Person>.FindBySql(trx, sql, name, Level.Senior).Select(p => p.Id));
                trx.Commit();
            }
        }
        [Fact]
        public void FindByIdsReturnsTypedObjectsInTheOrderOfTheIds()
        {
            Person a = Person.Stored("A"), b = Person.Stored("B");

            // The ids are given as b then a, and the result keeps that order.
            Person[] found = MyObject<Person>.FindById(new[] { b.Id, a.Id });

            Assert.Equal(new[] { "B", "A" }, found.Select(p => p.Name));
        }

        [Fact]
        public void OquerySqlIsAcceptedByFindBySql()
        {
            // A fresh tag makes this run's note texts unique, so notes saved earlier cannot match.
            string tag = Guid.NewGuid().ToString("N");
            foreach (string text in new[] { "x", "y", "z" })
                new Note { Text = text + tag }.Save();
            // Sorting the texts makes each comparison independent of the order in which the
            // database returns rows.
            Func<Oquery, string[]> texts = query => MyObject<Note>.FindBySql(query.ToSqlString()).Select(n => n.Text).OrderBy(t => t).ToArray();

            Assert.Equal(new[] { "x" + tag }, texts(new Oquery<Note>("text = 'x" + tag + "'")));
            // The inner Oquery is appended with UNION, so the query finds both the x and the y
            // note.
            Assert.Equal(new[] { "x" + tag, "y" + tag },
                texts(new Oquery<Note>("text = 'x" + tag + "'", new Oquery<Note>("text = 'y" + tag + "'"))));
            // An Oquery with neither an expression nor an inner query selects the whole table, so
            // it must find as many notes as the table holds.
            using (DBEngine dbe = DBEngine.GetInstance())
                Assert.Equal(Convert.ToInt32(dbe.ExecuteScalar("SELECT COUNT(*) FROM note")), texts(new Oquery<Note>()).Length);
        }
    }
}

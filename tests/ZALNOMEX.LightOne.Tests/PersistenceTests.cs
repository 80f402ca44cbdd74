/*
 * Tests writing objects back. Save inserts an employee into both of its tables and later updates
 * them, a failed update keeps the id, and a select-only member is not written. An update made from
 * a stale copy changes nothing, and Delete removes the rows from every table of the type.
 * Transactions commit, roll back, or end when disposed, raising their events in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    public class PersistenceTests
    {
        static object[] EmployeeRow(Guid id)
        {
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDataReader row = dbe.ExecuteReader("SELECT p.class_name, p.name, p.salary, p.level, p.grade, p.mentor_id, " +
                "p.buddy_id, e.company FROM person p JOIN employee e ON e.id = p.id WHERE p.id = {0}", id.ToString()))
            {
                Assert.True(row.Read());
                var values = new object[row.FieldCount];
                row.GetValues(values);
                // Guid values are turned into strings so they compare equal to the id strings in
                // the expected arrays.
                return values.Select(v => v is Guid ? v.ToString() : v).ToArray();
            }
        }

        [Fact]
        public void SaveInsertsIntoEveryTableThenUpdates()
        {
            Person mentor = Person.Stored("Mentor"), buddy = Person.Stored("Buddy");
            var employee = new Employee { Name = "Ana", Salary = 12.5M, Level = Level.Senior, Grade = Level.Junior,
                Mentor = mentor, Buddy = buddy, Company = "ACME" };
            var events = new List<string>();
            employee.Saving += (sender, trx) => events.Add("Saving");
            employee.Saved += (sender, trx) => events.Add("Saved");

            employee.Save();

            Assert.Equal(new[] { "Saving", "Saved" }, events);
            // Senior and Junior are stored as 2 and 1, and both references are stored as the
            // referenced ids.
            Assert.Equal(new object[] { typeof(Employee).FullName, "Ana", 12.5M, 2, 1, mentor.Id.ToString(), buddy.Id.ToString(), "ACME" },
                EmployeeRow(employee.Id));

            // The employee is found through the Person finder and updated through the base
            // reference; the cast changes the subclass field in the same save.
            Person loaded = MyObject<Person>.FindById(employee.Id);
            loaded.Name = "Bia";
            ((Employee)loaded).Company = "Other";
            loaded.Save();

            object[] row = EmployeeRow(employee.Id);
            Assert.Equal("Bia", row[1]);
            Assert.Equal("Other", row[7]);

            // A failed update keeps the id, so that the next Save updates the same row.
            loaded.Name = null;
            // The name column does not allow nulls, according to the schema test, so this save is
            // expected to fail.
            Assert.Throws<OperationCanceledException>(() => loaded.Save());
            Assert.Equal(employee.Id, loaded.Id);
            loaded.Name = "Cy";
            loaded.Save();
            Assert.Equal("Cy", EmployeeRow(employee.Id)[1]);

            // A member that is only selected is not written.
            var note = new Note { Text = "revision", Revision = 5 };
            note.Save();
            // Revision is select-only, so the stored value comes from the column itself, not from
            // the 5 set on the object.
            Assert.Equal("1", Db.Scalar("SELECT revision FROM note WHERE id = {0}", note.Id.ToString()));
        }

        [Fact]
        public void AnUpdateOfAStaleCopyChangesNoRow()
        {
            Guid id = Person.Stored("First").Id;
            // Both copies load the same row. After fresh saves, the stale copy's update is
            // expected to change nothing, so the first write wins.
            Person fresh = new Person(id), stale = new Person(id);
            fresh.Load();
            stale.Load();

            fresh.Name = "Fresh";
            fresh.Save();
            stale.Name = "Stale";
            stale.Save();

            Assert.Equal("Fresh", Db.Scalar("SELECT name FROM person WHERE id = {0}", id.ToString()));
        }

        [Fact]
        public void DeleteRemovesTheRow()
        {
            Person person = Person.Stored("Gone");
            var events = new List<string>();
            person.Deleting += (sender, trx) => events.Add("Deleting");
            person.Deleted += (sender, trx) => events.Add("Deleted");

            person.Delete();

            Assert.Equal(new[] { "Deleting", "Deleted" }, events);
            Assert.Equal(0, Db.Count("person", person.Id));
        }

        [Fact]
        public void DeletingASubclassObjectLeavesNoRowInAnyOfItsTables()
        {
            var employee = new Employee { Name = "Gone too" };
            employee.Save();

            employee.Delete();

            // Both the base table and the subclass table must be empty for the id, and the finder
            // must no longer return it.
            Assert.Equal(new long[] { 0, 0 }, new[] { Db.Count("person", employee.Id), Db.Count("employee", employee.Id) });
            Assert.DoesNotContain(MyObject<Employee>.FindAll(), found => found.Id == employee.Id);
        }

        [Fact]
        public void DataObjectFindsAndDeletesById()
        {
            var note = new Note { Text = "data object" };
            note.Save();
            // An empty Note serves only as the entry point for the instance finders and for Delete
            // by id.
            var dataObject = new Note();

            Assert.Contains(dataObject.FindAll(), found => found.Id == note.Id);
            Assert.Equal("data object", dataObject.FindById(note.Id).Text);
            // Deleting an id that has no row is expected to pass without an exception.
            dataObject.Delete(Guid.NewGuid());
            dataObject.Delete(note.Id);

            Assert.Equal(0, Db.Count("note", note.Id));
        }

        [Fact]
        public void ARolledBackSaveLeavesNoRowAndCommitRaisesItsEvents()
        {
            var events = new List<string>();
            Person rolledBack = new Person { Name = "Rolled back" }, committed = new Person { Name = "Committed" };
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                // The cast exposes the transaction's events; the order asserted below is rollback
                // events, then Concluded, then commit events, then Concluded.
                var trx = (MyDbTransaction)dbe.BeginTransaction();
                trx.Rollbacking += (sender, e) => events.Add("Rollbacking");
                trx.Rollbacked += (sender, e) => events.Add("Rollbacked");
                trx.Concluded += (sender, e) => events.Add("Concluded");
                rolledBack.Save(trx);
                trx.Rollback();
            }
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                var trx = (MyDbTransaction)dbe.BeginTransaction();
                trx.Commiting += (sender, e) => events.Add("Commiting");
                trx.Commited += (sender, e) => events.Add("Commited");
                trx.Concluded += (sender, e) => events.Add("Concluded");
                committed.Save(trx);
                trx.Commit();
            }

            Assert.Equal(new[] { "Rollbacking", "Rollbacked", "Concluded", "Commiting", "Commited", "Concluded" }, events);
            // The save made inside the rolled-back transaction must leave no row.
            Assert.Equal(0, Db.Count("person", rolledBack.Id));
            // The end of a using block without Commit ends the transaction too.
            var disposed = new Person { Name = "Disposed" };
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                // This transaction is disposed without Commit, so the save is undone; a second
                // transaction on the same engine can still commit.
                using (IDbTransaction trx = dbe.BeginTransaction())
                    disposed.Save(trx);
                using (IDbTransaction trx = dbe.BeginTransaction())
                    trx.Commit();
            }
            // The disposed transaction leaves no row, while the committed save from earlier stays.
            Assert.Equal(0, Db.Count("person", disposed.Id));
            Assert.Equal(1, Db.Count("person", committed.Id));
        }
    }
}

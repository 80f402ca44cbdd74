/*
 * Tests Load on objects created from an id alone. The row is inserted by plain SQL, and Load fills
 * plain fields, enums, nullable values and a referenced mentor from it. Loading and Loaded fire
 * once each, and a missing row or an unconvertible column value fails with
 * OperationCanceledException. PropertyChanged is raised during Load except for properties marked
 * as suppressed.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// The third argument fills mentor_id; passing null inserts a person with no mentor. Level
        /// 2 and grade NULL should read as Senior and null.
        /// </summary>
        const string InsertPerson = "INSERT INTO person (id, class_name, last_persistence, name, salary, level, grade, age, mentor_id) " +
            "VALUES ({0}, 'ZALNOMEX.LightOne.Tests.Person', NOW(6), {1}, 1500.50, 2, NULL, 30, {2})";

        [Fact]
        public void LoadFillsANeverCachedInstanceFromItsRow()
        {
            Guid mentorId = Guid.NewGuid(), id = Guid.NewGuid();
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                dbe.ExecuteNonQuery(InsertPerson, mentorId.ToString(), "Mentor", null);
                dbe.ExecuteNonQuery(InsertPerson, id.ToString(), "Raw", mentorId.ToString());
            }
            // The object starts with only its id, so everything asserted below must come from
            // Load.
            var person = new Person(id);
            int loading = 0, loaded = 0;
            person.Loading += (sender, trx) => loading++;
            person.Loaded += (sender, trx) => loaded++;

            person.Load();

            Assert.Equal("Raw", person.Name);
            Assert.Equal(1500.50M, person.Salary);
            Assert.Equal(Level.Senior, person.Level);
            Assert.Null(person.Grade);
            Assert.Equal(30, person.Age);
            Assert.Equal(mentorId, person.Mentor.Id);
            Assert.Equal("Mentor", person.Mentor.Name);
            Assert.Equal(1, loading);
            Assert.Equal(1, loaded);
        }

        [Fact]
        public void LoadOfAnIdWithNoRowOrAValueThatDoesNotConvertFails()
        {
            // No row exists for a fresh id, so Load is expected to fail.
            Assert.Throws<OperationCanceledException>(() => new Person(Guid.NewGuid()).Load());

            var note = new Note { Text = "not a number" };
            note.Save();
            // Revision is mapped to an int, so the text 'x' cannot be converted. Bumping
            // last_persistence makes the row newer than the saved object.
            Db.Scalar("UPDATE note SET revision = 'x', last_persistence = last_persistence + INTERVAL 1 SECOND WHERE id = {0}", note.Id.ToString());
            Exception error = Record.Exception(() => note.Load());
            // The bad row is deleted before the assertion, so a failing assertion does not leave
            // it in the table.
            Db.Scalar("DELETE FROM note WHERE id = {0}", note.Id.ToString());
            Assert.IsType<OperationCanceledException>(error);
        }

        [Fact]
        public void LoadRaisesPropertyChangedButNotForSuppressedProperties()
        {
            var note = new Note { Text = "text", Author = "author" };
            note.Save();
            var heard = new List<string>();
            note.PropertyChanged += (sender, e) => heard.Add(e.PropertyName);

            note.Load();

            Assert.Contains("Text", heard);
            // Author carries SupressNotifyPropertyChange, so no change event should be heard for
            // it.
            Assert.DoesNotContain("Author", heard);
        }
    }
}

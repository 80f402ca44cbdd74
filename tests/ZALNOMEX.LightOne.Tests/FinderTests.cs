using System;
using System.Linq;
using Xunit;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    public class FinderTests
    {
        [Fact]
        public void FindByIdsReturnsTypedObjectsInTheOrderOfTheIds()
        {
            Person a = Person.Stored("A"), b = Person.Stored("B");

            Person[] found = MyObject<Person>.FindById(new[] { b.Id, a.Id });

            Assert.Equal(new[] { "B", "A" }, found.Select(p => p.Name));
        }

        [Fact]
        public void OquerySqlIsAcceptedByFindBySql()
        {
            string tag = Guid.NewGuid().ToString("N");
            foreach (string text in new[] { "x", "y", "z" })
                new Note { Text = text + tag }.Save();
            Func<Oquery, string[]> texts = query => MyObject<Note>.FindBySql(query.ToSqlString()).Select(n => n.Text).OrderBy(t => t).ToArray();

            Assert.Equal(new[] { "x" + tag }, texts(new Oquery<Note>("text = 'x" + tag + "'")));
            Assert.Equal(new[] { "x" + tag, "y" + tag },
                texts(new Oquery<Note>("text = 'x" + tag + "'", new Oquery<Note>("text = 'y" + tag + "'"))));
            using (DBEngine dbe = DBEngine.GetInstance())
                Assert.Equal(Convert.ToInt32(dbe.ExecuteScalar("SELECT COUNT(*) FROM note")), texts(new Oquery<Note>()).Length);
        }
    }
}

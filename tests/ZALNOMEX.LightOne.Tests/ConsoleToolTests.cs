/*
 * Runs the console program's entry point against the test database and checks the result. A normal
 * run should add exactly one album, joined to its artist and genre. When the artist cannot be
 * found by name, the run should throw and add no album. The assembly attribute turns off test
 * parallelization for every test class, so these row-count comparisons don't overlap with other
 * tests' writes.
 */
using System;
using System.Reflection;
using MvcMusicStore.Models;
using Xunit;
using ZALNOMEX.LightOne.Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALNOMEX.LightOne.Tests
{
    public class ConsoleToolTests
    {
        static void RunProgram()
        {
            // Invoke wraps any exception from the entry point in a TargetInvocationException; the
            // second test unwraps it.
            typeof(Album).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void SavesTheAlbumOfIraAndPop()
        {
            long before = Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM album"));

            RunProgram();

            Assert.Equal(before + 1, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM album")));
            // The album with the newest last_persistence is taken to be the one this run just
            // saved.
            using (DBEngine dbe = DBEngine.GetInstance())
            using (var row = dbe.ExecuteReader(
                "SELECT al.title, al.price, ar.name, g.name FROM album al JOIN artist ar ON ar.id = al.artist_id " +
                "JOIN genre g ON g.id = al.genre_id ORDER BY al.last_persistence DESC LIMIT 1"))
            {
                Assert.True(row.Read());
                Assert.Equal("Vivendo e Não Aprendendo", row.GetString(0));
                Assert.Equal(10.0M, row.GetDecimal(1));
                Assert.Equal("Ira!", row.GetString(2));
                Assert.Equal("Pop", row.GetString(3));
            }
        }

        [Fact]
        public void WithoutTheArtistNoAlbumIsSaved()
        {
            long before = Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM album"));
            // Renaming the artist makes the program's lookup by name miss. The finally block
            // restores the name even when an assertion fails.
            Db.Scalar("UPDATE artist SET name = {0} WHERE name = {1}", "Ira (renamed)", "Ira!");
            try
            {
                var ex = Assert.Throws<TargetInvocationException>(() => RunProgram());
                Assert.IsType<OperationCanceledException>(ex.InnerException);
            }
            finally
            {
                Db.Scalar("UPDATE artist SET name = {0} WHERE name = {1}", "Ira!", "Ira (renamed)");
            }
            // The album count is compared only after the name is restored, and it must be
            // unchanged.
            Assert.Equal(before, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM album")));
        }
    }
}

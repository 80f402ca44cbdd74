/*
 * Tests the object cache for CachedItem, whose lifetime is two seconds. Each item is saved and
 * then renamed to "changed" by plain SQL behind the cache. Reading the saved name back therefore
 * shows the cached copy was used, while reading "changed" shows the row was read again.
 */
using System;
using System.Threading;
using Xunit;

namespace ZALNOMEX.LightOne.Tests
{
    public class CacheTests
    {
        static CachedItem StoredThenRenamedBySql(string name)
        {
            var item = new CachedItem { Name = name };
            item.Save();
            Db.Scalar("UPDATE cached_item SET name = 'changed' WHERE id = {0}", item.Id.ToString());
            return item;
        }

        [Fact]
        public void FindIsServedFromTheCacheUntilTheRowIsNewer()
        {
            Guid id = StoredThenRenamedBySql("cached").Id;

            // Right after the save, the cached copy still holds the saved name even though the row
            // now says "changed".
            Assert.Equal("cached", MyObject<CachedItem>.FindById(id).Name);
            // Edits of a found object stay out of the cache.
            MyObject<CachedItem>.FindById(id).Name = "edited";
            Assert.Equal("cached", MyObject<CachedItem>.FindById(id).Name);

            // Moving last_persistence forward makes the row newer than the cached copy, so the
            // next find is expected to return the renamed value.
            Db.Scalar("UPDATE cached_item SET last_persistence = last_persistence + INTERVAL 1 SECOND WHERE id = {0}", id.ToString());
            Assert.Equal("changed", MyObject<CachedItem>.FindById(id).Name);
        }

        [Fact]
        public void ACachedObjectExpiresAfterItsLifeTime()
        {
            Guid id = StoredThenRenamedBySql("expires").Id;

            // Three seconds is longer than the two-second LifeTime declared on CachedItem.
            Thread.Sleep(3000);

            Assert.Equal("changed", MyObject<CachedItem>.FindById(id).Name);
        }
    }
}

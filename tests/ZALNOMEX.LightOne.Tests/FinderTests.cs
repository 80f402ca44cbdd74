using System;
using System.Linq;
using Xunit;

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
    }
}

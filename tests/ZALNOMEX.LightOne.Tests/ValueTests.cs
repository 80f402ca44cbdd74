/*
 * xUnit tests that pin two behaviours: per-culture lookup of enum description attributes, and
 * identity-based equality, ordering, hashing and cloning of Person objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace ZALNOMEX.LightOne.Tests
{
    public class ValueTests
    {
        [Fact]
        public void EnumDescriptionFallsBackToTheInvariantCulture()
        {
            // Without a culture, the lookup returns a collection: Junior must carry exactly one
            // attribute and Senior none.
            Assert.Equal("Junior", Assert.Single(EnumDescriptionAttribute.GetDefinedAttribute(Level.Junior)).Description);
            Assert.Empty(EnumDescriptionAttribute.GetDefinedAttribute(Level.Senior));
            // With a culture, the lookup returns a single attribute, or null when none is defined.
            Assert.Equal("Junior", EnumDescriptionAttribute.GetDefinedAttribute(Level.Junior, new CultureInfo("pt-BR")).Description);
            Assert.Null(EnumDescriptionAttribute.GetDefinedAttribute(Level.Senior, new CultureInfo("pt-BR")));
            Assert.True(EnumDescriptionAttribute.IsDefined(Level.Junior));
            Assert.False(EnumDescriptionAttribute.IsDefined(Level.Senior));
        }

        [Fact]
        public void ObjectsWithTheSameIdAreEqual()
        {
            Guid id = Guid.NewGuid();
            Person a = new Person(id), b = new Person(id), other = new Person(Guid.NewGuid());

            Assert.True(a.Equals((object)b) && a == b && a.CompareTo(b) == 0);
            // Comparing with a value that is not a Person must return -2.
            Assert.True(a != other && !a.Equals(other) && a.CompareTo("text") == -2);
            Assert.True(a.CompareTo(other) != 0 && a.CompareTo(other) == -other.CompareTo(a));
            // The set lookup passes only if equal Ids also give equal hash codes.
            Assert.Contains(b, new HashSet<Person> { a });
            Assert.True(new Person() != new Person());
            var copy = (Person)a.Clone();
            // The clone's Id is Guid.Empty, so it must not equal its source.
            Assert.Equal(Guid.Empty, copy.Id);
            Assert.NotEqual(a, copy);
            Assert.True(new Employee().ImplicitlyIs(typeof(Person)) && !a.ImplicitlyIs(typeof(Employee)));
            Assert.True(MyObject.IsMyObject(typeof(Person)) && !MyObject.IsMyObject(typeof(string)));
        }
    }
}

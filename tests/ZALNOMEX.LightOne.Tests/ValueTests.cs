using System;
using System.Globalization;
using Xunit;

namespace ZALNOMEX.LightOne.Tests
{
    public class ValueTests
    {
        [Fact]
        public void EnumDescriptionFallsBackToTheInvariantCulture()
        {
            Assert.Equal("Junior", Assert.Single(EnumDescriptionAttribute.GetDefinedAttribute(Level.Junior)).Description);
            Assert.Empty(EnumDescriptionAttribute.GetDefinedAttribute(Level.Senior));
            Assert.Equal("Junior", EnumDescriptionAttribute.GetDefinedAttribute(Level.Junior, new CultureInfo("pt-BR")).Description);
            Assert.Null(EnumDescriptionAttribute.GetDefinedAttribute(Level.Senior, new CultureInfo("pt-BR")));
        }

        [Fact]
        public void ObjectsWithTheSameIdAreEqual()
        {
            Guid id = Guid.NewGuid();
            Person a = new Person(id), b = new Person(id), other = new Person(Guid.NewGuid());

            Assert.True(a.Equals((object)b) && a == b && a.CompareTo(b) == 0);
            Assert.True(a != other && !a.Equals(other) && a.CompareTo(other) == -1 && a.CompareTo("text") == -2);
            var copy = (Person)a.Clone();
            Assert.Equal(Guid.Empty, copy.Id);
            Assert.NotEqual(a, copy);
            Assert.True(new Employee().ImplicitlyIs(typeof(Person)) && !a.ImplicitlyIs(typeof(Employee)));
            Assert.True(MyObject.IsMyObject(typeof(Person)) && !MyObject.IsMyObject(typeof(string)));
        }
    }
}

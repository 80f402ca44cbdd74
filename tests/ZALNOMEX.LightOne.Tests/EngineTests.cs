using System;
using System.Configuration;
using Xunit;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    public class EngineTests
    {
        static long CountPerson(Guid id)
        {
            using (DBEngine dbe = DBEngine.GetInstance())
                return Convert.ToInt64(dbe.ExecuteScalar("SELECT COUNT(*) FROM person WHERE id = {0}", id.ToString()));
        }

        [Fact]
        public void ASettingGivenByCodeChoosesTheDatabase()
        {
            ConnectionStringSettings config = ConfigurationManager.ConnectionStrings["Test"];
            using (DBEngine dbe = DBEngine.GetInstance())
                Assert.Equal("lightone_test", dbe.Database);
            DBEngine.Mode = ConnStringMode.Programmatically;
            DBEngine.Setting = new ConnectionStringSettings("Second",
                config.ConnectionString.Replace("lightone_test", "lightone_test2"), config.ProviderName);
            Person person;
            try
            {
                person = Person.Stored("Second");
                Assert.Equal(1, CountPerson(person.Id));
            }
            finally
            {
                DBEngine.Mode = ConnStringMode.ConfigFile;
            }
            Assert.Equal(0, CountPerson(person.Id));
            using (DBEngine dbe = DBEngine.GetInstance())
                Assert.Equal("lightone_test", dbe.Database);
        }
    }
}

/*
 * Exercises the database engine directly: how {n} placeholders are sent, deleting a whole table,
 * reading column schema, and how settings shape the SQL and choose the database. Settings end up
 * in static state, so the configuration tests run inside a new AppDomain. That domain gets an
 * edited copy of the config file and hands back a single string through its data slot.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using Xunit;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Tests
{
    public class EngineTests
    {
        [Fact]
        public void RawSqlSendsPlaceholdersAsParameters()
        {
            Person person = Person.Stored("Raw SQL");
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                // Each {n} becomes a parameter, so a decimal and an id string are sent as values;
                // the update reports one affected row.
                Assert.Equal(1, dbe.ExecuteNonQuery("UPDATE person SET salary = {0} WHERE id = {1}", 7.25M, person.Id.ToString()));
                Assert.Equal("Raw SQL", dbe.ExecuteScalar("SELECT name FROM person WHERE salary = {0} AND id = {1}", 7.25M, person.Id.ToString()));
                using (IDataReader reader = dbe.ExecuteReader("SELECT name, salary FROM person WHERE id = {0}", person.Id.ToString()))
                {
                    Assert.True(reader.Read());
                    Assert.Equal(7.25M, reader.GetDecimal(1));
                }
                // The test expects this command to throw IndexOutOfRangeException when only {1}
                // appears in it, even though two arguments are supplied.
                Assert.Throws<IndexOutOfRangeException>(() => dbe.ExecuteScalar("SELECT {1}", 1, 2));
            }
        }

        [Fact]
        public void DeleteAllEmptiesTheTypesOwnTable()
        {
            new Note { Text = "one of all" }.Save();
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                // DeleteAll takes the type and is expected to leave the note table with zero rows.
                dbe.DeleteAll(typeof(Note));
                Assert.Equal(0L, Convert.ToInt64(dbe.ExecuteScalar("SELECT COUNT(*) FROM note")));
            }
        }

        [Fact]
        public void FieldSchemaGivesLengthAndNullability()
        {
            Field name = MetadataReader.GetFieldSchema<Person>("Name");
            // The name column is expected to report length 20 and no nulls, while grade allows
            // nulls.
            Assert.Equal(new object[] { 20, false }, new object[] { name.Lenght, name.AllowNull });
            Assert.True(MetadataReader.GetFieldSchema<Person>("Grade").AllowNull);
        }

        // Runs the action with new static state: in an AppDomain whose config file is the test App.config with extra appSettings.
        static string InNewDomain(CrossAppDomainDelegate action, string appSettings)
        {
            // The extra settings are inserted right after the opening appSettings tag; an empty
            // string leaves the copy identical to the current config.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("<appSettings>", "<appSettings>" + appSettings));
            AppDomain domain = AppDomain.CreateDomain("config", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // DoCallBack runs the static delegate inside the new domain. The delegate must
                // store its result with SetData before the domain is unloaded.
                domain.DoCallBack(action);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        static void SendSql()
        {
            string sql;
            try
            {
                using (DBEngine dbe = DBEngine.GetInstance())
                {
                    // After execution, CommandText holds the final SQL, showing the parameter
                    // prefix and case transform in effect.
                    dbe.ExecuteScalar("select {0} from note", 1);
                    sql = dbe.CommandText;
                }
            }
            catch (Exception ex)
            {
                // Walks down the inner exceptions. It stops at the exception that directly wraps
                // an ArgumentException, or at the innermost one when none does, and that
                // exception's message is recorded.
                while (ex.InnerException != null && !(ex.InnerException is ArgumentException))
                    ex = ex.InnerException;
                sql = ex.Message;
            }
            AppDomain.CurrentDomain.SetData("result", sql);
        }

        [Theory]
        [InlineData("", "select ?0 from note")]
        [InlineData("<add key=\"CustomParameterPrefix\" value=\"@\" /><add key=\"CustomQuoteStart\" value=\"`\" /><add key=\"CustomQuoteEnd\" value=\"`\" />", "select @0 from note")]
        [InlineData("<add key=\"CustomParameterPrefix\" value=\"@\" /><add key=\"CustomQuoteStart\" value=\"`\" />", "Required key \"CustomQuoteEnd\" when \"CustomParameterPrefix\" is defined.")]
        [InlineData("<add key=\"SqlCaseTransform\" value=\"Upper\" />", "SELECT ?0 FROM NOTE")]
        [InlineData("<add key=\"SqlCaseTransform\" value=\"Sideways\" />", "SqlCaseTransform key is wrong.")]
        public void ConfigurationShapesTheSql(string appSettings, string expected)
        {
            Assert.Equal(expected, InNewDomain(SendSql, appSettings));
        }

        static void SaveWithASettingGivenByCode()
        {
            ConnectionStringSettings config = ConfigurationManager.ConnectionStrings["Test"];
            // In Programmatically mode the engine uses the Setting assigned here, which points at
            // lightone_test2. Setting ConfigFile again returns to the "Test" connection from the
            // config file.
            DBEngine.Mode = ConnStringMode.Programmatically;
            DBEngine.Setting = new ConnectionStringSettings("Second",
                config.ConnectionString.Replace("lightone_test", "lightone_test2"), config.ProviderName);
            Guid id = Person.Stored("Second").Id;
            string result = Db.Count("person", id) + " in " + Db.Scalar("SELECT DATABASE()");
            DBEngine.Mode = ConnStringMode.ConfigFile;
            result += ", " + Db.Count("person", id) + " in " + Db.Scalar("SELECT DATABASE()");
            AppDomain.CurrentDomain.SetData("result", result);
        }

        [Fact]
        public void ASettingGivenByCodeChoosesTheDatabase()
        {
            // The person saved in the second database is counted once there and zero times in the
            // first.
            Assert.Equal("1 in lightone_test2, 0 in lightone_test", InNewDomain(SaveWithASettingGivenByCode, ""));
        }
    }
}

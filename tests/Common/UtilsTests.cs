/*
 * Checks the Utils helpers and CultureSettings, one behaviour per test. The tests cover merging
 * JSON into a serialised object, writing a QPD stream to the temp folder and deleting it, listing
 * enum members, and formatting an assembly version. The last test switches the thread cultures for
 * the length of a using block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DalneNex.Connect.Common;
using MagiQpdSrv;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenriRix.Data;
using Xunit;

namespace DalneNex.Tests.Common
{
    public class UtilsTests
    {
        [Fact]
        public void CombineDataOverwritesValuesAndUnitesArrays()
        {
            var value = new { Name = "hood", Sizes = new[] { 1, 2 }, Flow = 10 };

            // Scalars from the JSON overwrite the object's values, so Flow 10 becomes 25. Arrays
            // are united without duplicates, so [1,2] and [2,3] give [1,2,3]. Name, which the JSON
            // lacks, is kept.
            string combined = Utils.CombineData(value, "{\"Flow\":25,\"Sizes\":[2,3]}");

            Assert.True(JToken.DeepEquals(JObject.Parse("{\"Name\":\"hood\",\"Sizes\":[1,2,3],\"Flow\":25}"), JObject.Parse(combined)));
            // A blank JSON string changes nothing: the result equals the object's plain
            // serialisation.
            Assert.Equal(JsonConvert.SerializeObject(value), Utils.CombineData(value, " "));
        }

        [Fact]
        public void SaveDatabaseFileWritesTheQpdStreamToTheTempFolderAndDeleteTempFileRemovesIt()
        {
            byte[] bytes = { 7, 8, 9 };

            string file = Utils.SaveDatabaseFile(new ProductData { QpdStream = new MemoryStream(bytes) });

            Assert.True(Directory.Exists(Utils.GetTempPath()));
            // The temp folder ends in DalneNexConnect and exists once a file has been saved into
            // it.
            Assert.EndsWith("DalneNexConnect", Utils.GetTempPath());
            Assert.StartsWith(Utils.GetTempPath(), file);
            Assert.EndsWith(".qpd", file);
            Assert.Equal(bytes, File.ReadAllBytes(file));
            Utils.DeleteTempFile(file);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DisciplineAndPartClassListsLeaveOutTheUninitialisedMember()
        {
            // Every enum member except the notYetInitialized one is listed, in declaration order.
            Assert.Equal(Enum.GetValues(typeof(disciplineId)).Cast<disciplineId>().Where(d => d != disciplineId.DId_notYetInitialized), Utils.GetDisciplines());
            Assert.Equal(Enum.GetValues(typeof(partClassId)).Cast<partClassId>().Where(p => p != partClassId.PCId_notYetInitialized), Utils.GetPartClasses());
        }

        [Fact]
        public void GetVersionNumberGivesMajorMinorAndBuild()
        {
            // Only three parts are kept: major, minor and build, so the revision is dropped.
            Assert.Equal("4.0.0", Utils.GetVersionNumber(typeof(object).Assembly));
        }

        [Fact]
        public void CultureSettingsSwitchesTheThreadCultureUntilDisposed()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

            using (new CultureSettings("fi-FI"))
            {
                Assert.Equal("fi-FI", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("fi-FI", Thread.CurrentThread.CurrentUICulture.Name);
            }
            // Dispose restores the very same culture objects, not just cultures with the same
            // name.
            Assert.Same(culture, Thread.CurrentThread.CurrentCulture);
            Assert.Same(uiCulture, Thread.CurrentThread.CurrentUICulture);

            // A blank culture name leaves the thread culture as it was.
            using (new CultureSettings(" "))
            {
                Assert.Same(culture, Thread.CurrentThread.CurrentCulture);
            }
        }
    }
}

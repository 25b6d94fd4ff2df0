/*
 * Tests fetching and finalizing a product's QPD data against Portal.exe. That process is started
 * for each test on the port of the token URL and serves .qpd files from a temp folder. The
 * constructor waits until the process prints "Listening" before any request is made, and Dispose
 * kills the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using MagiQpd;
using Qbase;
using RenriRix;
using RenriRix.Data;
using RenriRix.Enums;
using RenriRix.Exceptions;
using RenriRix.Utils.QPD;
using RenriRix.Utils.QPD.Data;
using Xunit;

namespace DalneNex.Tests.RenriRix
{
    /// <summary>
    /// Runs the portal stand-in, serving a folder of QPD files, on the port that RenriRix's shipped
    /// settings name.
    /// </summary>
    public class ProductDataHandlerTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test, so the two tests never serve each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));
        private readonly Process portal;

        public ProductDataHandlerTests()
        {
            Directory.CreateDirectory(folder);
            // Reuses the port of the configured token URL so that requests ProductDataHandler
            // builds from the same settings reach this process.
            int port = new Uri(ConfigManager.GetUrl(DalneNexUrl.Token)).Port;
            // Arguments are the port and the quoted folder; the quotes keep a temp path with
            // spaces as one argument.
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Portal.exe"), string.Format("{0} \"{1}\"", port, folder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            portal = Process.Start(start);
            // ReadLine blocks until the first output line, so requests are only sent once the
            // server reports that it is listening.
            Assert.StartsWith("Listening", portal.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            // Kill is followed by WaitForExit so the process has ended before the folder is
            // deleted and the next test starts one.
            portal.Kill();
            portal.WaitForExit();
            portal.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AProductIsDownloadedWithATokenAndFinalized()
        {
            // Builds a file with product F, its variants V1 and V2 (linked to F through
            // ParentProductID), and an attachment Q.
            QbaseController qpd = new QbaseController(null, new CQbaseFile());
            qpd.SetEntry(new Entry(cid.Luminaire, "F"));
            foreach (string size in new[] { "V1", "V2" })
            {
                Entry entry = new Entry(cid.Luminaire, size);
                entry.SetAttribute(aid.ParentProductID, "F");
                qpd.SetEntry(entry);
            }
            qpd.SetEntry(new Entry(cid.QmodelAttachment, "Q"));
            // Saved as F.qpd so that a request for product F finds it.
            File.WriteAllBytes(Path.Combine(folder, "F.qpd"), qpd.GetStream().ToArray());

            DalneNexConnectionInfo info = new DalneNexConnectionInfo { AppVersion = "CRV171", CreateFamilyDatabase = true };
            ProductData data = new ProductData { ProductID = "F", VariantID = "V2" };
            // The application id for the request comes from the connection info.
            data.QpdStream = ProductDataHandler.GetProductAttachmentStream(data, ConfigManager.GetApplicationIdForDownload(info), new DalneNexAuthenticator());
            ProductDataHandler.FinalizeData(info, data);
            // After finalizing, the stream still holds all four entries in file order (F, V1, V2
            // and Q), not only the variant asked for.
            Assert.Equal(new[] { "F", "V1", "V2", "Q" }, Ids(data));
        }

        [Fact]
        public void AMissingProductEndsInTheReportedError()
        {
            ProductData data = new ProductData { ProductID = "Missing" };
            // The portal's 404 ends in a GALSARENException with the default code. Its message
            // quotes the product id, and it keeps the WebException and its response as the inner
            // exception.
            GALSARENException error = Assert.Throws<GALSARENException>(() => ProductDataHandler.GetProductAttachmentStream(data, "CRV171", new DalneNexAuthenticator()));
            Assert.Equal(ResourceCode.ErrorDefault, error.Code);
            Assert.Contains("'Missing'", error.Message);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)((WebException)error.InnerException).Response).StatusCode);
        }

        private static string[] Ids(ProductData data)
        {
            // The stream must be left at position 0 so that it can be read as it is.
            Assert.Equal(0, data.QpdStream.Position);
            QbaseController qpd = new QbaseController(null);
            qpd.OpenQbaseFile(data.QpdStream);
            return qpd.ReadAllIDs().Keys.ToArray();
        }
    }
}

using System.Diagnostics;
using System.Linq;
using DalneNex.Connect.Common;
using Xunit;

namespace DalneNex.Tests.Common
{
    public class MagiNewsStarterTests
    {
        [Fact]
        public void StartsMagiNewsFromItsRegistryKeyWithQuotedArgumentsAndShutsItDown()
        {
            MagiNewsStarter starter = new MagiNewsStarter("DalneNex", "Revit 2019", "2018 UR-2");
            string folder = MagiNewsStandIn.Build();
            try
            {
                // Without its key nothing is started, and nothing thrown.
                starter.StartMagiNews();

                MagiNewsStandIn.Register(folder);
                starter.StartMagiNews();

                Process news = Assert.Single(MagiNewsStandIn.WaitFor(folder, 1));
                Assert.Equal(new[] { "DalneNex", "Revit 2019", "2018 UR-2" }, MagiNewsStandIn.CommandLine(news).Skip(1));

                starter.ShutDownMagiNews();
                Assert.Empty(MagiNewsStandIn.WaitFor(folder, 0));
            }
            finally
            {
                MagiNewsStandIn.Remove(folder);
            }
        }
    }
}

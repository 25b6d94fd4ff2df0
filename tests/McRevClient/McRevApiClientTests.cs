// The MagiCAD API client as the host runs it: MagiCAD's add-in registers its API service at
// start-up, then the plug-in's client registers its server when the application is initialized or a
// document is opened.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using MagiCAD.Plugins.McRevClient;
using Progman.MagiCAD.API;
using Xunit;

namespace DalneNex.Tests.McRevClient
{
    public class McRevApiClientTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test starts with its own
        /// application.
        /// </summary>
        private readonly UIControlledApplication application = new UIControlledApplication(new Application("2019", LanguageType.English_USA));
        private readonly ApiAccessService service;

        public McRevApiClientTests()
        {
            // ApiAccess is static, so it is cleared first, to keep a value set by an earlier test
            // from passing an assertion here.
            McRevApiClient.ApiAccess = null;
            // MagiCAD's start-up registers the API access service, which the test then looks up by
            // its id.
            new MagiCADApplication().OnStartup(application);
            service = (ApiAccessService)ExternalServiceRegistry.GetService(ApiAccessService.ApiServiceId);
        }

        [Fact]
        public void ApplicationInitializedRegistersOneServerBesideTheActiveOnesAndItGetsTheApi()
        {
            OtherServer other = new OtherServer();
            // Another server is already registered and active, so the client's server must be
            // added beside it rather than replace it.
            service.AddServer(other);
            service.SetActiveServers(new[] { other.GetServerId() });
            Guid id = Guid.NewGuid();

            // Initalize only hooks the events, and the server is registered when one of them
            // fires. The DocumentOpened that follows adds no second server, as the count of two
            // shows.
            new McRevApiClient(id.ToString()).Initalize(application);
            application.ControlledApplication.RaiseApplicationInitialized();
            application.ControlledApplication.RaiseDocumentOpened(new Document());

            Assert.IsType<McAccessServer>(service.GetServer(id));
            Assert.Equal(2, service.GetRegisteredServerIds().Count);
            // The client's server is appended to the active list after the one that was already
            // active.
            Assert.Equal(new[] { other.GetServerId(), id }, service.GetActiveServerIds());
            Assert.Same(service.Access, McRevApiClient.ApiAccess);
        }

        [Fact]
        public void DocumentOpenedRegistersTheServerWhenItComesFirst()
        {
            // With a null id the client registers under a fixed default id, the one checked below.
            new McRevApiClient(null).Initalize(application);
            application.ControlledApplication.RaiseDocumentOpened(new Document());
            application.ControlledApplication.RaiseApplicationInitialized();

            // DocumentOpened alone registers the server, and the later ApplicationInitialized adds
            // no second active id.
            Assert.Equal(new[] { new Guid("d2412f34-608c-447d-8ac1-f68cedbd4170") }, service.GetActiveServerIds());
            Assert.Same(service.Access, McRevApiClient.ApiAccess);
        }

        [Fact]
        public void TwoClientsWithOtherIdsEachRegisterTheirOwnServer()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            // Two clients on one application, each with its own id, both register when the event
            // fires once.
            new McRevApiClient(first.ToString()).Initalize(application);
            new McRevApiClient(second.ToString()).Initalize(application);
            application.ControlledApplication.RaiseApplicationInitialized();

            Assert.Equal(first, service.GetServer(first).GetServerId());
            Assert.Equal(second, service.GetServer(second).GetServerId());
        }

        [Fact]
        public void NothingIsRegisteredWhenTheServiceIsNotAMultiServerService()
        {
            // A plain ExternalService, not a multi-server one, is registered under the same id.
            // The client then registers nothing and leaves ApiAccess null.
            ExternalService plainService = new ExternalService(ApiAccessService.ApiServiceId);
            ExternalServiceRegistry.RegisterService(plainService);

            new McRevApiClient(null).Initalize(application);
            application.ControlledApplication.RaiseApplicationInitialized();

            Assert.Empty(plainService.GetRegisteredServerIds());
            Assert.Null(McRevApiClient.ApiAccess);
        }

        /// <summary>
        /// A minimal server whose only role is to fill the registered and active lists before the
        /// client's server is added.
        /// </summary>
        private class OtherServer : IExternalServer
        {
            private readonly Guid id = Guid.NewGuid();

            public Guid GetServerId() => id;

            public ExternalServiceId GetServiceId() => ApiAccessService.ApiServiceId;

            public string GetName() => "Other";

            public string GetVendorId() => "TEST";

            public string GetDescription() => "Other";
        }
    }
}

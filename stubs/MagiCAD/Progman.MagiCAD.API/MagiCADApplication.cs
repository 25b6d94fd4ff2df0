// Stand-in for MagiCAD for Revit's own side of its access API (Progman.MagiCAD.API). MagiCAD is a
// Revit add-in: the host loads MagiCADApplication from its manifest, MagiCAD.addin, and at start-up
// it registers the API's external service. Each server made active in that service is granted the
// one API of this MagiCAD, or denied with the reason: a server that needs another API version, one
// without an id, or one made active while another is being granted.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Progman.MagiCAD.API.V1;
using Progman.MagiCAD.API.V1.Client;

namespace Progman.MagiCAD.API
{
    public class MagiCADApplication : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            ExternalServiceRegistry.RegisterService(new ApiAccessService());
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }

    public class ApiAccessService : MultiServerService
    {
        public static readonly ExternalServiceId ApiServiceId = new ExternalServiceId(new Guid("CB418246-BE6C-4B5A-83CF-397F4BD706E7"));
        public static readonly Guid ApiVersion = new Guid("6D088A4B-641A-4236-BEA5-ECF57A89CF82");

        private bool granting;

        public ApiAccessService() : base(ApiServiceId)
        {
        }

        public ApiAccess Access { get; } = new ApiAccess();

        /// <summary>
        /// Servers that were active already keep their access and are not told again.
        /// </summary>
        public override void SetActiveServers(IList<Guid> serverIds)
        {
            IList<Guid> wereActive = GetActiveServerIds();
            base.SetActiveServers(serverIds);
            foreach (IApiAccessServer server in GetActiveServerIds().Except(wereActive).Select(GetServer).OfType<IApiAccessServer>())
            {
                if (granting)
                {
                    server.OnAccessDenied(ApiAccessFailureCode.ReentrantMagicadApiRequest);
                }
                else if (server.ApiVersionRequired != ApiVersion)
                {
                    server.OnAccessDenied(ApiAccessFailureCode.IncompatibleMagicadVersion);
                }
                else if (server.GetServerId() == Guid.Empty)
                {
                    server.OnAccessDenied(ApiAccessFailureCode.InvalidServerConfiguration);
                }
                else
                {
                    granting = true;
                    try
                    {
                        server.OnAccessGranted(Access);
                    }
                    finally
                    {
                        granting = false;
                    }
                }
            }
        }
    }

    public class ApiAccess : IApiAccess
    {
        public ApiInfo Info { get; } = new ApiInfo();

        public ApiFunctions Api { get; } = new ApiFunctions();
    }
}

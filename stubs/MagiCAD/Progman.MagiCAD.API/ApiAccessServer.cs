// Stand-in for MagiCAD for Revit's access API (Progman.MagiCAD.API.V1.Client): a plug-in's server,
// added to MagiCAD's API service, is told whether it may use the API.
using System;
using Autodesk.Revit.DB.ExternalService;
using Progman.MagiCAD.API.V1;

namespace Progman.MagiCAD.API.V1.Client
{
    public interface IApiAccessServer : IExternalServer
    {
        /// <summary>
        /// The version of the API the server is written for.
        /// </summary>
        Guid ApiVersionRequired { get; }

        void OnAccessGranted(IApiAccess api);

        void OnAccessDenied(ApiAccessFailureCode errorCode);
    }

    public enum ApiAccessFailureCode
    {
        IncompatibleMagicadVersion,
        InvalidServerConfiguration,
        ReentrantMagicadApiRequest
    }
}

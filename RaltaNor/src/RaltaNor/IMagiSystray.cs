/*
 * Declares a WCF service contract whose host shows various balloon messages, reports whether it is
 * alive and can be stopped, plus an enum of plugin platforms.
 */
using System.ServiceModel;

namespace RaltaNor
{
    [ServiceContract]
    public interface IMagiSystray
    {
        [OperationContract]
        void ShowBalloon(string caption, string text);

        [OperationContract]
        void ShowInstallationCompleteBalloon();

        [OperationContract]
        void ShowUnInstallingBalloon();

        [OperationContract]
        void ShowDownloadCompleteBalloon(string downloadedFileFullPath, string description, int timeout = 0);

        [OperationContract]
        void ShowErrorReportBalloon(MagiErrorReport errorReport);

        [OperationContract]
        void ShowUpdateAppBalloon();

        [OperationContract]
        bool IsAlive();

        [OperationContract]
        void Stop();
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum SupportedPluginPlatform
    {
        Autocad = 1,
        Revit = 2
    }
}

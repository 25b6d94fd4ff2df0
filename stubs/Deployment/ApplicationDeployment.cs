// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment, which Mono's
// System.Deployment does not hold. ClickOnce does not run here, so a program is never started as a
// ClickOnce (network) deployment: there is no current deployment and so no activation address.

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        /// <summary>
        /// As in ClickOnce, asking for it outside a deployment is an error.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("The application was not started as a ClickOnce deployment."); }
        }

        public Uri ActivationUri { get; private set; }
    }
}

// Stand-in for Revit's Autodesk.Revit.DB.ExternalService: services that one add-in registers and
// others add servers to. A multi-server service keeps its servers and which of them are active.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExternalService
{
    public class ExternalServiceId : IEquatable<ExternalServiceId>
    {
        public ExternalServiceId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool Equals(ExternalServiceId other) => !(other is null) && other.Guid == Guid;

        public override bool Equals(object obj) => Equals(obj as ExternalServiceId);

        public override int GetHashCode() => Guid.GetHashCode();
    }

    public interface IExternalServer
    {
        Guid GetServerId();

        ExternalServiceId GetServiceId();

        string GetName();

        string GetVendorId();

        string GetDescription();
    }

    public class ExternalService
    {
        private readonly List<IExternalServer> servers = new List<IExternalServer>();

        public ExternalService(ExternalServiceId serviceId)
        {
            ServiceId = serviceId;
        }

        public ExternalServiceId ServiceId { get; }

        /// <summary>
        /// Refuses a server made for another service, or one whose id is taken.
        /// </summary>
        public void AddServer(IExternalServer server)
        {
            if (!ServiceId.Equals(server.GetServiceId()) || GetServer(server.GetServerId()) != null)
            {
                throw new Exceptions.ArgumentException($"Server {server.GetServerId()} cannot be added to service {ServiceId.Guid}.");
            }
            servers.Add(server);
        }

        public IList<Guid> GetRegisteredServerIds() => servers.Select(s => s.GetServerId()).ToList();

        public IExternalServer GetServer(Guid serverId) => servers.FirstOrDefault(s => s.GetServerId() == serverId);
    }

    /// <summary>
    /// The owner of the service acts on the active servers when they are set; an owner that does
    /// so derives from this class and overrides SetActiveServers.
    /// </summary>
    public class MultiServerService : ExternalService
    {
        private List<Guid> activeServerIds = new List<Guid>();

        public MultiServerService(ExternalServiceId serviceId) : base(serviceId)
        {
        }

        /// <summary>
        /// A copy: changing it changes nothing until it is passed to SetActiveServers.
        /// </summary>
        public IList<Guid> GetActiveServerIds() => activeServerIds.ToList();

        /// <summary>
        /// Refuses ids of servers that are not registered.
        /// </summary>
        public virtual void SetActiveServers(IList<Guid> serverIds)
        {
            if (serverIds.Any(id => GetServer(id) == null))
            {
                throw new Exceptions.ArgumentException("Only registered servers can be made active.");
            }
            activeServerIds = serverIds.Distinct().ToList();
        }
    }

    /// <summary>
    /// The host's list of services by id.
    /// </summary>
    public static class ExternalServiceRegistry
    {
        private static readonly Dictionary<ExternalServiceId, ExternalService> services = new Dictionary<ExternalServiceId, ExternalService>();

        /// <summary>
        /// Called by the add-in that provides the service. A later service with the same id takes
        /// its place.
        /// </summary>
        public static void RegisterService(ExternalService service)
        {
            services[service.ServiceId] = service;
        }

        /// <summary>
        /// Null when no add-in has registered the service.
        /// </summary>
        public static ExternalService GetService(ExternalServiceId serviceId)
        {
            return services.TryGetValue(serviceId, out ExternalService service) ? service : null;
        }
    }
}

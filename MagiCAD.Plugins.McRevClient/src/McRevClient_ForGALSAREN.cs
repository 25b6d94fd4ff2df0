/*
 * Lets a Revit add-in register itself with a multi-server external service and receive a MagiCAD
 * API access object. McRevApiClient.Initalize hooks two Revit events, and whichever fires first
 * registers an McAccessServer carrying the client's id and marks it active. The service then calls
 * the server back: a grant stores the access object in a static property shared by all clients,
 * and a denial shows a message box.
 */
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using Progman.MagiCAD.API;
using Progman.MagiCAD.API.V1;
using Progman.MagiCAD.API.V1.Client;
using System;
using System.Windows.Forms;

namespace MagiCAD.Plugins.McRevClient
{
  public class McAccessServer : IApiAccessServer
  {
    /// <summary>
    /// RegisterToMcRevApi sets this before AddServer, so the service sees the client's id;
    /// GetServerId returns the same field.
    /// </summary>
    public Guid Id
    {
      get { return serverGuid; }
      set { serverGuid = value; }
    }

    public Guid ApiVersionRequired
    {
      get { return new Guid( "6D088A4B-641A-4236-BEA5-ECF57A89CF82" ); }
    }

    /// <summary>
    /// ApiAccess is static, so the last access granted is shared by every McRevApiClient instance.
    /// </summary>
    public void OnAccessGranted( IApiAccess api )
    {
      // here server gets access to magicad api
      McRevApiClient.ApiAccess = api;
    }

    public void OnAccessDenied( ApiAccessFailureCode errorCode )
    {
      // Any failure code not matched here falls through to the generic access-denied message.
      if ( errorCode == ApiAccessFailureCode.IncompatibleMagicadVersion )
        MessageBox.Show( "McRevClient: incompatible MagiCAD version." );
      else if ( errorCode == ApiAccessFailureCode.InvalidServerConfiguration )
        MessageBox.Show( "McRevClient: invalid MagiCAD server configuration." );
      else if ( errorCode == ApiAccessFailureCode.ReentrantMagicadApiRequest )
        MessageBox.Show( "McRevClient: recurring api request." );
      else
        MessageBox.Show( "McRevClient: access denied." );
    }

    public string GetDescription()
    {
      return "MCRevServer";
    }

    public string GetName()
    {
      return "MCRevServer";
    }

    public Guid GetServerId()
    {
      return serverGuid;
    }

    public ExternalServiceId GetServiceId()
    {
      // This must equal the service id looked up in RegisterToMcRevApi.
      return new ExternalServiceId( new Guid( "CB418246-BE6C-4B5A-83CF-397F4BD706E7" ) );
    }

    public string GetVendorId()
    {
      return "MAGI";
    }

    /// <summary>
    /// Each McAccessServer keeps its own id, so servers of clients with other ids stay apart.
    /// </summary>
    private Guid serverGuid;

  }

  public class McRevApiClient
  {
    /// <summary>
    /// A null or empty id keeps the default guid; a non-GUID string makes the Guid constructor
    /// throw FormatException.
    /// </summary>
    public McRevApiClient( string id )
    {
      if ( !string.IsNullOrEmpty( id ) )
      guid = new Guid( id );
    }

    public static object ApiAccess { get; set; }
    /// <summary>
    /// Both handlers share the registered flag, so only the first of the two events registers and
    /// later events do nothing.
    /// </summary>
    public void Initalize( UIControlledApplication application )
    {
      application.ControlledApplication.ApplicationInitialized += ( sender, args ) =>
      {
        if ( !registered )
        {
          RegisterToMcRevApi();
          registered = true;
        }
      };
      application.ControlledApplication.DocumentOpened += ( sender, args ) =>
        {
          if ( !registered )
          {
            RegisterToMcRevApi();
            registered = true;
          }
        };
    }

    private void RegisterToMcRevApi()
    {
      // add new api access server for mcrev api
      MultiServerService service = ExternalServiceRegistry.GetService( new ExternalServiceId( new Guid( "CB418246-BE6C-4B5A-83CF-397F4BD706E7" ) ) ) as MultiServerService;
      // If no such service exists, nothing is added, yet registered still becomes true, so no
      // later event retries.
      if ( service != null )
      {
        McAccessServer server = new McAccessServer();
        server.Id = guid;
        service.AddServer( server );
        // SetActiveServers replaces the whole list, so the current one is read and extended to
        // keep other active servers active.
        var activeServers = service.GetActiveServerIds();
        activeServers.Add( server.Id );
        service.SetActiveServers( activeServers );
      }
    }

    private bool registered = false;
    /// <summary>
    /// Used when the constructor gets a null or empty id.
    /// </summary>
    private Guid guid = new Guid( "d2412f34-608c-447d-8ac1-f68cedbd4170" );
  }
}

/*
 * Ways help can be attached to a Revit button: none, a context id, a URL, or a CHM help file.
 */
namespace DalneNex.Connect.Revit
{
    public enum RevitButtonHelpType
    {
        None,

        ContextId,

        Url,

        ChmFile
    }
}

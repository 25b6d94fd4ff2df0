using DalneNex.Connect.Common;

namespace DalneNex.Connect.Revit
{
  public class RevitButton : Button
  {
    public RevitButton()
    {
      ConnSettings = new ConnectionSettings();
    }

    public ConnectionSettings ConnSettings { get; set; }

    public RevitButtonHelp Help { get; set; }
  }

  public class RevitButtonHelp
  {
    public RevitButtonHelpType Type { get; set; }

    public string Path { get; set; }

    /// <summary>
    /// Help is valid only when None has an empty path, or any other type has a non-empty path.
    /// </summary>
    public bool IsValid()
    {
      return (Type == RevitButtonHelpType.None && string.IsNullOrEmpty(Path))
                  || (Type != RevitButtonHelpType.None && !string.IsNullOrEmpty(Path));
    }
  }
}

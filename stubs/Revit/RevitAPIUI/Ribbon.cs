// Stand-in for Revit's Autodesk.Revit.UI ribbon: panels, push and split buttons and the data they
// are made from. Each button keeps the assembly path and class name of the command it runs, its
// texts, images and contextual help, so that a host can list them and run the command.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        None,
        ContextId,
        Url,
        ChmFile
    }

    public enum RibbonItemType
    {
        PushButton,
        SplitButton,
        Separator
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpPath = helpPath;
        }

        public string HelpPath { get; }
    }

    /// <summary>
    /// What a ribbon item is made from. Images are kept as given (WPF ImageSource objects in the
    /// add-ins); they are typed object so that this stand-in runs without WPF.
    /// </summary>
    public abstract class RibbonItemData
    {
        private ContextualHelp contextualHelp;

        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }

        public string Text { get; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public object Image { get; set; }

        public object LargeImage { get; set; }

        public object ToolTipImage { get; set; }

        public void SetContextualHelp(ContextualHelp help)
        {
            contextualHelp = help;
        }

        public ContextualHelp GetContextualHelp() => contextualHelp;
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// The command is the class className in the assembly at the path assemblyName.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }
    }

    public class SplitButtonData : RibbonItemData
    {
        public SplitButtonData(string name, string text) : base(name, text)
        {
        }
    }

    /// <summary>
    /// An item on a panel or in a split button, made from its data; its texts and images can be
    /// changed afterwards.
    /// </summary>
    public class RibbonItem
    {
        private readonly ContextualHelp contextualHelp;

        internal RibbonItem(RibbonItemType itemType, RibbonItemData data)
        {
            ItemType = itemType;
            Name = data?.Name;
            ItemText = data?.Text;
            ToolTip = data?.ToolTip;
            LongDescription = data?.LongDescription;
            Image = data?.Image;
            LargeImage = data?.LargeImage;
            ToolTipImage = data?.ToolTipImage;
            contextualHelp = data?.GetContextualHelp();
        }

        public RibbonItemType ItemType { get; }

        public string Name { get; }

        public string ItemText { get; set; }

        public string ToolTip { get; set; }

        public string LongDescription { get; set; }

        public object Image { get; set; }

        public object LargeImage { get; set; }

        public object ToolTipImage { get; set; }

        public ContextualHelp GetContextualHelp() => contextualHelp;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(RibbonItemType.PushButton, data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }

        public string ClassName { get; }
    }

    /// <summary>
    /// A button with a drop-down list of push buttons and separators.
    /// </summary>
    public class SplitButton : RibbonItem
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal SplitButton(SplitButtonData data) : base(RibbonItemType.SplitButton, data)
        {
        }

        public PushButton AddPushButton(PushButtonData data)
        {
            PushButton button = new PushButton(data);
            items.Add(button);
            return button;
        }

        public void AddSeparator()
        {
            items.Add(new RibbonItem(RibbonItemType.Separator, null));
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Makes a push button or a split button from the data; names are unique in a panel.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData data)
        {
            if (items.Any(i => i.Name == data.Name))
            {
                throw new Exceptions.ArgumentException($"Item \"{data.Name}\" already exists in panel \"{Name}\".");
            }
            RibbonItem item = data is PushButtonData pushButtonData ? new PushButton(pushButtonData) : (RibbonItem)new SplitButton((SplitButtonData)data);
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }
}

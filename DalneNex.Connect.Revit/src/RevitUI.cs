using Autodesk.Revit.UI;
using System;
using System.Linq;

using DalneNex.Connect.Common;

namespace DalneNex.Connect.Revit
{
    public class RevitUI
    {
        RevitUISettings settings;

        /// <summary>
        /// RevitUi Constructor
        /// </summary>
        /// <param name="settings"></param>
        public RevitUI(RevitUISettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Creates UI buttons
        /// </summary>
        /// <param name="application"></param>
        public void CreateUI(UIControlledApplication application, string appName)
        {
#if !DEBUG
            if (!new MagiCADChecker(application.ControlledApplication.VersionNumber, appName).ShowCloudTab())
            {
                return;
            }
#endif
            CreateRibbonTab(application);

            RibbonPanel panel = CreateRibbonPanel(application);

            if (panel == null) return;

            SplitButton splitButton = null;
            if (settings.Buttons != null && settings.Buttons.Count(p=>p.MenuSeparator == false) > 1)
            {                                
                SplitButtonData splitButtonData = new SplitButtonData(settings.TabName, settings.TabName);
                splitButton = panel.AddItem(splitButtonData) as SplitButton;
            }

            foreach (RevitButton btn in settings.Buttons)
            {
                PushButtonData pushButtonData = new PushButtonData(btn.ButtonName, btn.ButtonText, settings.AssemblyName, btn.ClassName);

                if (btn.Help != null && btn.Help.IsValid())
                {
                    pushButtonData.SetContextualHelp(new ContextualHelp((ContextualHelpType)btn.Help.Type, btn.Help.Path));
                }

                if (splitButton == null)
                {
                    if (btn.MenuSeparator) continue;
                    PushButton pushButton = panel.AddItem(pushButtonData) as PushButton;
                    pushButton.ToolTip = btn.ToolTip;
                    pushButton.LongDescription = btn.LongDescription;
                    pushButton.Image = ImageHandler.ToImageSource(new System.Drawing.Bitmap(btn.Image));
                    pushButton.LargeImage = ImageHandler.ToImageSource(new System.Drawing.Bitmap(btn.LargeImage));
                    pushButton.ToolTipImage = ImageHandler.ToImageSource(new System.Drawing.Bitmap(btn.ToolTipImage));
                }
                else
                {
                    pushButtonData.ToolTip = btn.ToolTip;
                    pushButtonData.LongDescription = btn.LongDescription;
                    pushButtonData.Image = ImageHandler.ToImageSource(new System.Drawing.Bitmap(btn.Image));
                    pushButtonData.LargeImage = ImageHandler.ToImageSource(new System.Drawing.Bitmap(btn.LargeImage));
                    pushButtonData.ToolTipImage = ImageHandler.ToImageSource(new System.Drawing.Bitmap(btn.ToolTipImage));
                    if(btn.MenuSeparator)
                        splitButton.AddSeparator();
                    else
                        splitButton.AddPushButton(pushButtonData);
                }
            }
        }
        #region Private methods
        /// <summary>
        /// Creates Ribbon tab
        /// </summary>
        /// <param name="application"></param>
        private void CreateRibbonTab(UIControlledApplication application)
        {
            //create tabs with given name
            try
            {
                application.CreateRibbonTab(this.settings.TabName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
            }

        }

        /// <summary>
        /// Adds a new panel to Revit
        /// </summary>
        /// <param name="application">Revit's application object</param>
        /// <returns>New Revit panel</returns>
        private RibbonPanel CreateRibbonPanel(UIControlledApplication application)
        {
            RibbonPanel rp = null;

            try
            {
                rp = application.CreateRibbonPanel(this.settings.TabName, settings.RibbonName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                foreach (RibbonPanel panel in application.GetRibbonPanels(this.settings.TabName))
                {
                    if (panel.Name.Equals(this.settings.RibbonName))
                    {
                        rp = panel;
                    }
                }
            }

            return rp;
        }
        #endregion Private methods

    }
}

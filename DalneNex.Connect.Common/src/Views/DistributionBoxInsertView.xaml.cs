/*
 * Code-behind for a window that only builds its XAML-defined content and adds no logic of its own.
 */
using MagiCAD.Plugins;
using MagiCAD.Plugins.MagiDefines;
using RenriRix.Utils;
using MagiQpd;
using MagiQpdSrv;
using System.Windows;

namespace DalneNex.Connect.Common.Views
{
    public partial class DistributionBoxInsertView : Window
    {
        public DistributionBoxInsertView()
        {
            InitializeComponent();
        }
    }
}

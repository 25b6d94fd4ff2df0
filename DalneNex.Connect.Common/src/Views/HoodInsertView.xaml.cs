/*
 * Dialog for editing a kitchen hood before insertion. The constructor binds the window to the hood
 * and shows a level choice for imports or a user code field otherwise. It also fills the top and
 * bottom level boxes. Editing either level recomputes the other from the hood height, and typed
 * input is limited to digits. ShowHoodView blocks until the window closes and returns the hood
 * only when Insert passed validation.
 */
using DalneNex.Connect.Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace DalneNex.Connect.Common.Views
{
    //A single instance per product should be used.
    public partial class HoodInsertView : Window
    {
        /// <summary>
        /// Set only by a valid Insert; closing by Cancel or by the window frame leaves it false.
        /// </summary>
        bool InsertOperation = false;

        public KitchenHood Hood { get; set; }

        public HoodInsertView(KitchenHood hood, bool isImport = false, List<KeyValuePair<string,string>> levels = null)
        {
            this.Hood = hood;
            InitializeComponent();

            //Visibility and content
            LevelLabel.Visibility = isImport ? Visibility.Visible : Visibility.Hidden;
            LevelDropDown.Visibility = isImport ? Visibility.Visible : Visibility.Hidden;
            UserCodeLabel.Visibility = !isImport ? Visibility.Visible : Visibility.Hidden;
            UserCodeText.Visibility = !isImport ? Visibility.Visible : Visibility.Hidden;
            if (isImport)
            {
                UserCodeText.Text = hood.UserCode;
            }
            if (levels != null)
            {
                // Levels are sorted by key and the first one is preselected.
                LevelDropDown.ItemsSource = from l in levels
                                            orderby l.Key
                                            select l;
                LevelDropDown.SelectedIndex = 0;
            }

            // A bottom level of 0 is treated as unset: the boxes show 0 and the hood height, so
            // height 500 gives 0 and 500.
            if (hood.BottomLevelOfTheHood == 0)
            {
                BottomLevelValue.Text = "0";
                TopLevelValue.Text = Hood.Height.ToString();
            }
            else
            {
                BottomLevelValue.Text = hood.BottomLevelOfTheHood.ToString();
                TopLevelValue.Text = Hood.TopLevelOfTheHood.ToString();
            }
            this.DataContext = Hood;
        }

        public bool ShowHoodView(out KitchenHood hood)
        {
            this.ShowDialog();
            // The out value is null whenever the dialog closed without a valid Insert.
            if (this.InsertOperation)
            {
                hood = Hood;
                return true;
            }
            hood = null;

            return false;
        }

        private void buttonInsert_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                this.InsertOperation = true;
                this.Close();
            }
            else
            {
                // Only one missing field is named; MissingValue decides which.
                MessageBox.Show("Please fill in the " + MissingValue() + " field.", "Bratano DalneNex Connect");
            }
        }

        private bool IsValid()
        {
            return MissingValue() == "";
        }

        /// <summary>
        /// The checks run in order and each later hit overwrites an earlier one, so the last
        /// missing field wins. With no user code and no extract system, the message names Extract
        /// system. Only string.Empty is tested, so a null value does not count as missing.
        /// </summary>
        private string MissingValue()
        {
            string missing = "";
            if (Hood.UserCode == string.Empty)
                missing = "User Code";
            if (Hood.ExtractSystemID == string.Empty)
                missing = "Extract system";
            // A supply system is required only when the hood includes a supply device.
            if (Hood.IncludesSupplyDevice && Hood.SupplySystemID == string.Empty)
                missing = "Supply system";
            return missing;
        }

        private void TopLevelValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            int LimitValue = 0;
            // Non-numeric or empty text leaves the hood unchanged. A top of 2500 with height 500
            // sets the bottom to 2000.
            if (int.TryParse(TopLevelValue.Text, out LimitValue))
            {
                Hood.TopLevelOfTheHood = LimitValue;
                Hood.BottomLevelOfTheHood = LimitValue - Hood.Height;
                BottomLevelValue.Text = Hood.BottomLevelOfTheHood.ToString();
            }            
        }

        private void BottomLevelValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            int LimitValue = 0;
            if (int.TryParse(BottomLevelValue.Text, out LimitValue))
            {
                Hood.BottomLevelOfTheHood = LimitValue;
                // A bottom of 2000 with height 500 gives a top of 2500.
                Hood.TopLevelOfTheHood = LimitValue + Hood.Height;
                TopLevelValue.Text = Hood.TopLevelOfTheHood.ToString();
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TopLevelValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing a non-digit, so minus signs and decimal points
            // cannot be typed.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        private void BottomLevelValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Applies the same digits-only rule to the bottom level box.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }
    }
}

/*
 * Runs a WPF dialog for editing saved custom colour themes with twelve colour slots. Each slot's
 * combo box gets a handler, and the order of _comboBoxes, _comboxBoxHandlers and the theme's slot
 * indices is the same. Picking a theme in themeBox loads it into _theme and pushes its colours to
 * the handlers. A colour picked in a combo box is written back into _theme. Save writes _theme
 * under the typed name and Delete removes by that name; both then rebuild the theme list, which
 * reloads a theme through the selection handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Office.Interop.Word;
using PrivoTec;
using System.Management;

using _Office = Microsoft.Office.Core;
using GalsaLio;


namespace AlroVik.Windows
{
    public partial class BBThemeWindow : System.Windows.Window
    {
        /// <summary>
        /// Working copy that every slot edit goes into; Save writes this object.
        /// </summary>
        BBOfficeTheme _theme = new BBOfficeTheme();
        List<ComboBox> _comboBoxes = new List<ComboBox>();
		/// <summary>
		/// Handler i belongs to _comboBoxes[i], so an IndexOf lookup here gives the slot index.
		/// </summary>
		List<BBColorComboxBoxHandler> _comboxBoxHandlers = new List<BBColorComboxBoxHandler>();
        /// <summary>
        /// Taken once from the document's current palette when the window opens. Later palette
        /// changes do not reach this window.
        /// </summary>
        PrivoTecSpotColorPalette _palette;
        Document document;

        public BBThemeWindow(Document pres)
        {
            InitializeComponent();
            themeBox.ToolTip = GalsaLio.Properties.Resources.Select_active_theme_for_editing;
            deleteButton.ToolTip = GalsaLio.Properties.Resources.Delete_the_active_Theme;
            saveButton.ToolTip = GalsaLio.Properties.Resources.Save_the_active_Theme;
            nameBox.ToolTip = GalsaLio.Properties.Resources.Active_theme_name_to_create_a_new_theme + "\n" + GalsaLio.Properties.Resources.enter_its_name_and_click_on_Save_at_the_end;
            document = pres;
            _palette = Palettes.SharedInstance(pres).CurrentSpotColorPalette;
            // The order of this list is the colour slot index used by GetZenviraColorAtIndex and
            // SetZenviraColorAtIndex. It matches the label rows in the XAML, so keep the two in
            // step.
            _comboBoxes.Add(dark1ComboBox);
            _comboBoxes.Add(light1ComboxBox);
            _comboBoxes.Add(dark2ComboxBox);
            _comboBoxes.Add(light2ComboxBox);
            _comboBoxes.Add(accent1ComboxBox);
            _comboBoxes.Add(accent2ComboxBox);
            _comboBoxes.Add(accent3ComboxBox);
            _comboBoxes.Add(accent4ComboxBox);
            _comboBoxes.Add(accent5ComboxBox);
            _comboBoxes.Add(accent6ComboxBox);
            _comboBoxes.Add(hyperlinkComboxBox);
            _comboBoxes.Add(followedHyperlinkComboxBox);
            //set default before load
			_theme.Dark1Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Light1Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Dark2Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Light2Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Accent1Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Accent2Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Accent3Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Accent4Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Accent5Color = new BBOfficeThemeColor(_palette[0]);
            _theme.Accent6Color = new BBOfficeThemeColor(_palette[0]);
            _theme.HyperlinkColor = new BBOfficeThemeColor(_palette[0]);  
            _theme.FollowedHyperlinkColor = new BBOfficeThemeColor(_palette[0]);

            foreach (ComboBox combo in _comboBoxes)
            {
                // Each combo box is distinct, so this yields 0 to 11 in list order.
                int index = _comboBoxes.IndexOf(combo);
                PrivoTecSpotColor spotColor = _theme.GetZenviraColorAtIndex(index, _palette);
				BBColorComboxBoxHandler handler = new BBColorComboxBoxHandler(combo, spotColor , document);
				// Every slot must hold a colour; no "no colour" choice is offered.
				handler.canChooseNoColor = false;
                handler.colorSelectionChanged += new BBColorComboxBoxHandler.ColorSelectionHandler(colorChangedForHandler);
                _comboxBoxHandlers.Add(handler);
            }

            List<BBOfficeTheme> themes = BBOfficeTheme.CustomThemes();
            foreach (BBOfficeTheme theme in themes)
            {
                themeBox.Items.Add(theme);
            }

            //select and load default port theme for edition
            themeBox.SelectedIndex = 0;
            // Delete starts enabled only when at least one saved theme exists.
            deleteButton.IsEnabled = (themeBox.Items.Count > 0);
        }

        /// <summary>
        /// A null colour is ignored, so the slot keeps its previous colour.
        /// </summary>
        public void colorChangedForHandler(object sender, ComboBox comboxBox, PrivoTecSpotColor color)
        {
            if (color != null)
            {
                // determine which control has changed
                int index = _comboxBoxHandlers.IndexOf((BBColorComboxBoxHandler)sender);
                // sender must be one of this window's handlers; its position in the list is the
                // slot index.
                _theme.SetZenviraColorAtIndex(index, color);
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            int selIndex = 0;
            // Saves under the name currently typed, which can be new or an existing theme's name.
            _theme.SaveAs(this.nameBox.Text);
            // Clearing the list raises SelectionChanged with no selected item, which
            // themeBox_SelectionChanged skips.
            this.themeBox.Items.Clear();
            List<BBOfficeTheme> themes = BBOfficeTheme.CustomThemes();
            int i = 0;
            foreach (BBOfficeTheme theme in themes)
            {
                themeBox.Items.Add(theme);
                // The saved theme is found by name; if nothing matches, the first entry is
                // selected.
                if (theme.name == this.nameBox.Text)
                    selIndex = i;
                i++;
            }
            // This selection reloads the chosen theme into the editor through
            // themeBox_SelectionChanged.
            themeBox.SelectedIndex = selIndex;
            deleteButton.IsEnabled = (themeBox.Items.Count > 0);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Keeps the theme name usable as a file name and enables Save and Delete only while the
        /// name is non-empty.
        /// </summary>
        private void nameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox nameBox = (TextBox)sender;
            int index = nameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars());
            // Runs at most once per event because of the return. Setting Text raises TextChanged
            // again, so each pass removes one invalid character. For example, "a/b" becomes "ab"
            // with the caret at 1. The button updates happen on the final, clean pass.
            while (index > -1)
            {
                nameBox.Text = nameBox.Text.Remove(index, 1);
                nameBox.SelectionStart = index;
                nameBox.SelectionLength = 0;
                return;
            }
            saveButton.IsEnabled = (nameBox.Text.Length > 0);
            deleteButton.IsEnabled = (nameBox.Text.Length > 0);
        }

        private void themeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // change the combobox selection to reflect the theme
            ComboBox themeBox = (ComboBox)sender;
            BBOfficeTheme selectedTheme = (BBOfficeTheme)themeBox.SelectedItem;
            // SelectedItem is null when nothing is selected, for example right after the list is
            // cleared.
            if (selectedTheme != null)
            {
				//read the theme for this theme
				nameBox.Text = selectedTheme.name;
				// Setting nameBox.Text above also runs nameBox_TextChanged, which updates the Save
				// and Delete buttons for this name.
				_theme.Load(selectedTheme.path);

                foreach (ComboBox combo in _comboBoxes)
                {
                    int index = _comboBoxes.IndexOf(combo);
                    // A slot with no matching spot colour leaves its combo box and its slot in
                    // _theme unchanged.
                    PrivoTecSpotColor spotColor = _theme.GetZenviraColorAtIndex(index, _palette);
                    if (spotColor != null)
                    {
                        _comboxBoxHandlers[index].SetSelectedColor(spotColor);
                        // Writes the found colour back so _theme and the combo box agree on the
                        // slot.
                        _theme.SetZenviraColorAtIndex(index, spotColor);
                    }

                }
			}
        }
			
		private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
			// Deletes by the typed name, which can differ from the selected theme if the user
			// edited the name.
			_theme.Delete(nameBox.Text);
            this.themeBox.Items.Clear();
            List<BBOfficeTheme> themes = BBOfficeTheme.CustomThemes();
            foreach (BBOfficeTheme theme in themes)
            {
                themeBox.Items.Add(theme);
            }

            //select and load default port theme for edition
            themeBox.SelectedIndex = 0;
            // After the rebuild, the first remaining theme is selected and loaded, and Delete
            // stays enabled only while themes remain.
            deleteButton.IsEnabled = (themeBox.Items.Count > 0);
        }
    }
}

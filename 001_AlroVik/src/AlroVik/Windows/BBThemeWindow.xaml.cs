/*
 * Dialog for editing, saving and deleting named custom colour themes, each of whose twelve slots
 * takes a spot colour from the presentation's current palette. Every slot has a combo box and a
 * colour handler, both stored at the same index in two parallel lists, and that index is the slot
 * number passed to the theme's get and set methods. Handler callbacks write the picked colour into
 * one working BBOfficeTheme. Choosing a list entry loads its file into that same object and
 * refreshes the combos, Save writes it under the typed name, and Delete removes the theme with
 * that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Properties = GalsaLio.Properties;
using PrivoTec;

namespace AlroVik.Windows
{
    /// <summary>
    /// Interaction logic for BBThemeWindow.xaml
    /// </summary>
    public partial class BBThemeWindow : Window
    {
        private Presentation pptPresentation;
        /// <summary>
        /// The single working theme; loading, editing, saving and deleting all go through this
        /// object.
        /// </summary>
        private BBOfficeTheme _theme = new BBOfficeTheme();
        /// <summary>
        /// Order must match the slot index used by GetZenviraColorAtIndex and
        /// SetZenviraColorAtIndex: Dark 1 is 0, Followed Hyperlink is 11.
        /// </summary>
        private List<ComboBox> _comboBoxes = new List<ComboBox>();
        /// <summary>
        /// The handler at index i drives _comboBoxes[i], and colorChangedForHandler relies on this
        /// alignment to find the slot.
        /// </summary>
        private List<BBColorComboxBoxHandler> _comboxBoxHandlers = new List<BBColorComboxBoxHandler>();
        /// <summary>
        /// Current spot palette, read once at construction; theme slots resolve their colours
        /// against it.
        /// </summary>
        private PrivoTecSpotColorPalette _palette;

        public BBThemeWindow(Presentation pres)
        {
            InitializeComponent();

            themeBox.ToolTip = Properties.Resources.Select_active_theme_for_editing;
            deleteButton.ToolTip = Properties.Resources.Delete_the_active_Theme;
            saveButton.ToolTip = Properties.Resources.Save_the_active_Theme;
            nameBox.ToolTip = Properties.Resources.Active_theme_name_to_create_a_new_theme + "\n" + Properties.Resources.enter_its_name_and_click_on_Save_at_the_end;
            pptPresentation = pres;
            _palette = Palettes.SharedInstance(pres).CurrentSpotColorPalette;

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

            // Every slot starts with the palette's first colour, so each handler has a colour
            // before any saved theme is loaded.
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

            foreach (ComboBox cb in _comboBoxes)
            {
                // With twelve distinct boxes, IndexOf equals the loop position and gives the slot
                // number.
                int index = _comboBoxes.IndexOf(cb);
                PrivoTecSpotColor spotColor = _theme.GetZenviraColorAtIndex(index, _palette);

                BBColorComboxBoxHandler handler = new BBColorComboxBoxHandler(cb, spotColor, pptPresentation);
                handler.canChooseNoColor = false;
                handler.colorSelectionChanged += colorChangedForHandler;
                _comboxBoxHandlers.Add(handler);
            }

            List<BBOfficeTheme> themes = BBOfficeTheme.CustomThemes();
            foreach (BBOfficeTheme theme in themes)
            {
                themeBox.Items.Add(theme);
            }
            // When themes exist, this selects the first one and themeBox_SelectionChanged loads it
            // into the name box and combos.
            themeBox.SelectedIndex = 0;
            deleteButton.IsEnabled = (themeBox.Items.Count > 0);
        }

        // delegate call back for color changed
        public void colorChangedForHandler(object sender, ComboBox comboxBox, PrivoTecSpotColor color)
        {
            // A null colour is ignored, so the slot keeps its previous colour; the sender's
            // position among the handlers gives the slot.
            if (color != null)
            {
                int index = _comboxBoxHandlers.IndexOf((BBColorComboxBoxHandler)sender);
                _theme.SetZenviraColorAtIndex(index, color);
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            int select = 0;
            // The working theme is written under the typed name, and the list is then rebuilt from
            // CustomThemes.
            _theme.SaveAs(nameBox.Text);

            // Clearing the items leaves no selection, and SelectionChanged does nothing while the
            // selected item is null.
            themeBox.Items.Clear();
            List<BBOfficeTheme> themes = BBOfficeTheme.CustomThemes();
            int i = 0;
            foreach (BBOfficeTheme theme in themes)
            {
                themeBox.Items.Add(theme);
                // The saved theme is chosen by name; with several matches the last wins, and with
                // none the first entry (select starts at 0).
                if (theme.name == nameBox.Text)
                    select = i;
                i++;
            }
            // Setting the index reloads that theme from its file through
            // themeBox_SelectionChanged.
            themeBox.SelectedIndex = select;
            deleteButton.IsEnabled = (themeBox.Items.Count > 0);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window; edits not yet saved stay only in the working theme.
            this.Close();
        }

        private void nameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox nameBox = (TextBox)sender;
            // For example, "a/b" has '/' at 1 and becomes "ab" with the caret at 1.
            int index = nameBox.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars());
            if (index > -1)
            {
                // The bad character is removed where it was found; setting Text raises this again
                // for any further one.
                nameBox.Text = nameBox.Text.Remove(index, 1);
                nameBox.SelectionStart = index;
                nameBox.SelectionLength = 0;
            }
            else
            {
                // Here both buttons follow whether a name is typed, while elsewhere Delete follows
                // the item count.
                saveButton.IsEnabled = nameBox.Text.Length > 0;
                deleteButton.IsEnabled = nameBox.Text.Length > 0;
            }
        }

        private void themeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox themeBox = (ComboBox)sender;
            BBOfficeTheme selectedTheme = (BBOfficeTheme)themeBox.SelectedItem;
            if (selectedTheme != null)
            {
                // Setting the name also runs nameBox_TextChanged, which updates the buttons.
                nameBox.Text = selectedTheme.name;
                _theme.Load(selectedTheme.path);
                foreach (ComboBox cb in _comboBoxes)
                {
                    int index = _comboBoxes.IndexOf(cb);
                    PrivoTecSpotColor spotColor = _theme.GetZenviraColorAtIndex(index, _palette);
                    // A slot whose colour is not found in the current palette leaves its combo
                    // showing the previous selection.
                    if (spotColor != null)
                    {
                        _comboxBoxHandlers[index].SetSelectedColor(spotColor);
                        _theme.SetZenviraColorAtIndex(index, spotColor);
                    }
                }
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The theme is deleted by the typed name, which need not be the entry selected in the
            // list.
            _theme.Delete(nameBox.Text);

            themeBox.Items.Clear();
            List<BBOfficeTheme> themes = BBOfficeTheme.CustomThemes();
            foreach (BBOfficeTheme theme in themes)
            {
                themeBox.Items.Add(theme);
            }
            themeBox.SelectedIndex = 0;
            deleteButton.IsEnabled = (themeBox.Items.Count > 0);
        }
    }
}

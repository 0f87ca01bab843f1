/*
 * Reads the fill and outline colors of Word's current selection and matches them against the
 * active document's current spot color palette, then passes the result to the task pane view. It
 * also writes a chosen spot color back to the selection. WindowSelectionChanged raises the static
 * isWindowSelectionChange flag for the length of its refresh, and UpdateShapeColor checks that
 * flag to skip making fills solid, changing line styles and clearing colors. The static
 * fillEnabled and outlineEnabled fields keep the results of the last refresh.
 * SetSelectedObjectsColor takes the selection from the active window itself, so callers pass only
 * the color and the fill-or-outline choice.
 */
using Microsoft.Office.Interop.Word;
using Microsoft.VisualStudio.Tools.Applications;
using AlroVik.Windows;
using System;
using System.Linq;
using Office = Microsoft.Office.Core;
using AlraLio.Marshaler;
using Microsoft.Office.Core;
using PrivoTec;

namespace AlroVik
{
    /// <summary>
    /// Selection change handling for Microsoft Word
    /// </summary>
    class WordSelectionChangedHandler
    {
        // When setting the task pane UI, we set isWindowSelectionChange to prevent ribbon changes to
        // update the palette manager.
        public static bool isWindowSelectionChange = false;
        /// <summary>
        /// Reset to false at the start of each refresh. It becomes true for a selection with
        /// non-empty text, or for a shape selection in which no shape holds a chart.
        /// </summary>
        public static bool fillEnabled;
        /// <summary>
        /// Only shape selections can enable outlines; text selections always leave this false.
        /// </summary>
        public static bool outlineEnabled;
        
        /// <summary>
        /// Builds a snapshot of six color values plus an isTextFill flag and sends it to the pane
        /// view. A BGR of -1 and a null name both mean "no color". For a shape range, each shape
        /// overwrites the values, so the last shape's colors are the ones kept.
        /// </summary>
        public static void WindowSelectionChanged(Selection Sel, Microsoft.Office.Tools.CustomTaskPane taskPane)
        {
            // Set for the whole refresh so that ribbon events fired while the pane is being
            // updated are told apart from user actions; it is cleared again at the end, also when
            // an exception escapes.
            isWindowSelectionChange = true;
            try
            {
                // These defaults are what the pane receives when no branch below applies, for
                // example an empty insertion point or a selection type other than normal or shape.
                PrivoTecSpotColor spot = null;
                bool isTextFill = false;
                fillEnabled = false;
                String fillName = null;
                int fillBGR = -1;
                outlineEnabled = false;
                String outlineName = null;
                int outlineBGR = -1;

                if (Sel != null)
                {
                    // Only a normal selection with some text counts as a text fill. A bare caret
                    // has empty Text and leaves everything disabled.
                    if (Sel.Type == WdSelectionType.wdSelectionNormal)
                    {
                        // check for text fill color
                        if (Sel.Text != "")
                        {
                            isTextFill = true;
                            fillEnabled = true;
                            outlineEnabled = false;
                            // Word's font color is used directly as a BGR integer. For example,
                            // pure red is 0x0000FF, which is 255.
                            int bgr = (int)Sel.Font.Color;
                            fillBGR = bgr;
                            // When the palette has a spot color for this BGR, the fill name is
                            // that spot's Number; otherwise only the raw BGR is reported.
                            spot = Palettes.SharedInstance(Sel.Application.ActiveDocument).CurrentSpotColorPalette.FindSpotColorByBGR(bgr);
                            if (spot != null)
                            {
                                fillName = spot.Number;
                            }
                            else
                            {
                                fillName = null;
                            }
                            outlineName = null;
                            outlineBGR = -1;
                        }
                    }

                    if (Sel.Type == WdSelectionType.wdSelectionShape)
                    {
                        fillEnabled = true;
                        outlineEnabled = true;
                        int bgr;
                        // Each shape overwrites fillBGR, fillName, outlineBGR and outlineName, so
                        // in a multi-shape range only the last shape's values survive. The pane
                        // view is not updated for such ranges anyway.
                        foreach (Microsoft.Office.Interop.Word.Shape shape in Sel.ShapeRange)
                        {
                            // can't do recolor on charts; indicate we'll never allow it on a chart
                            if (shape.HasChart == Office.MsoTriState.msoTrue)
                            {
                                fillEnabled = false;
                                outlineEnabled = false;
                            }
                            else
                            {
                                bgr = shape.Fill.ForeColor.RGB;
                                fillBGR = bgr;
                                spot = Palettes.SharedInstance(Sel.Application.ActiveDocument).CurrentSpotColorPalette.FindSpotColorByBGR(bgr);
                                // The BGR is reported even when the fill is hidden, but a spot
                                // name is given only when the fill is visible.
                                if (spot != null && shape.Fill.Visible == Office.MsoTriState.msoTrue)
                                {
                                    fillName = spot.Number;
                                }
                                else
                                {
                                    fillName = null;
                                }


                                bgr = shape.Line.ForeColor.RGB;
                                outlineBGR = bgr;
                                spot = Palettes.SharedInstance(Sel.Application.ActiveDocument).CurrentSpotColorPalette.FindSpotColorByBGR(bgr);
                                // The outline follows the same rule as the fill: a spot name is
                                // given only for a visible line.
                                if (spot != null && shape.Line.Visible == Office.MsoTriState.msoTrue)
                                {
                                    outlineName = spot.Number;
                                }
                                else
                                {
                                    outlineName = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null selection clears every value explicitly, giving the same result as
                    // the defaults above.
                    fillEnabled = false;
                    fillName = null;
                    fillBGR = -1;
                    outlineEnabled = false;
                    outlineName = null;
                    outlineBGR = -1;
                
                }

                if (taskPane != null)
                {
                    // Expects the pane's first child control to be an ElementHost hosting an
                    // MOTaskPaneView. A different control type makes the cast throw; the finally
                    // block still clears the flag, but the screen refresh below does not run.
                    System.Windows.Forms.Integration.ElementHost elementHost = (System.Windows.Forms.Integration.ElementHost)taskPane.Control.Controls[0];
                    if (elementHost != null)
                    {
                        MOTaskPaneView userControl = (MOTaskPaneView)elementHost.Child;
                        if (userControl != null)
                        {
                            if (Sel != null && Sel.Type == WdSelectionType.wdSelectionShape)
                            {
                                // With two or more shapes selected, the pane is left showing its
                                // previous values rather than the last shape's colors.
                                if (Sel.ShapeRange.Count <= 1)
                                {
                                    userControl.updateColorInfo(fillEnabled, fillName, fillBGR, outlineEnabled, outlineName, outlineBGR, isTextFill);
                                }
                            }
                            else
                            {
                                userControl.updateColorInfo(fillEnabled, fillName, fillBGR, outlineEnabled, outlineName, outlineBGR, isTextFill);
                            }
                        }

                    }
                }
            }
            finally
            {
                // Cleared before the screen refresh, so only the pane update runs with the flag
                // set.
                isWindowSelectionChange = false;
            }

            // bug #16186: Portion of document not refreshed after color change using ribbon and options tab
            Globals.ThisAddIn.Application.ScreenRefresh();
        }

        /// <summary>
        /// Applies a spot color to a shape's fill (isFill true) or its line (isFill false). A null
        /// color hides the fill or line and sets its color to white, but not while
        /// isWindowSelectionChange is set. Any exception is swallowed, and the screen refresh still
        /// runs afterwards.
        /// </summary>
        private static void UpdateShapeColor(Microsoft.Office.Interop.Word.Shape shape, PrivoTecSpotColor color, bool isFill)
        {
            try
            {
                if (isFill)
                {
                    if (color != null && !isWindowSelectionChange)
                    {
                        // Makes the fill solid before the color is set, so a gradient or pattern
                        // fill becomes a plain fill. This step is skipped during a selection
                        // refresh.
                        shape.Fill.Solid();
                    }
                    if (color != null)
                    {
                        shape.Fill.ForeColor.TintAndShade = 1;
                        shape.Fill.ForeColor.RGB = color.BGR;
                        shape.Fill.Visible = Office.MsoTriState.msoTrue;
                    }
                    else
                    {
                        if (!isWindowSelectionChange)
                        {
                            shape.Fill.ForeColor.TintAndShade = 0.0f;
                            // 0xFFFFFF is white in both BGR and RGB order.
                            shape.Fill.ForeColor.RGB = 0xffffff;
                            shape.Fill.Visible = Office.MsoTriState.msoFalse;
                        }
                    }
                }
                else
                {
                    // set to single style if it's not already one of selected options
                    if (color != null && !isWindowSelectionChange)
                    {
                        // Only a mixed line style is replaced with a single line; any other
                        // existing style is kept.
                        if (shape.Line.Style == Office.MsoLineStyle.msoLineStyleMixed)
                        {
                            shape.Line.Style = Office.MsoLineStyle.msoLineSingle;
                        }
                    }

                    if (color != null)
                    {
                        shape.Line.ForeColor.TintAndShade = 1;
                        shape.Line.ForeColor.RGB = color.BGR;
                        shape.Line.Visible = Office.MsoTriState.msoTrue;
                    }
                    else
                    {
                        if (!isWindowSelectionChange)
                        {
                            shape.Line.ForeColor.TintAndShade = 0.0f;
                            shape.Line.ForeColor.RGB = 0xffffff;
                            shape.Line.Visible = Office.MsoTriState.msoFalse;
                        }
                    }
                }

            }
            catch (Exception)
            {

            }

            Globals.ThisAddIn.Application.ScreenRefresh();
        }

        private static void UpdateTableColor(Microsoft.Office.Interop.Word.Table table, PrivoTecSpotColor color, bool isFill)
        {

        }

        /// <summary>
        /// Takes the selection from the active window rather than from the caller. A null color
        /// clears the fill instead of setting one.
        /// </summary>
        public static void SetSelectedObjectsColor(PrivoTecSpotColor color, bool isFill)
        {
            Selection Sel = Globals.ThisAddIn.Application.ActiveWindow.Selection;
            
            // A normal selection with no text has nothing to color, so the method returns without
            // any change.
            if (Sel.Type == WdSelectionType.wdSelectionNormal && Sel.Text == "")
            {
                return;
            }
            if (Sel.Type == WdSelectionType.wdSelectionShape)
            {
                foreach (Microsoft.Office.Interop.Word.Shape shape in Sel.ShapeRange)
                {
                    // The count check is inside the loop. With one shape, that shape is recolored;
                    // with two or more, no shape changes. This matches the rule the pane update
                    // follows.
                    if (Sel.ShapeRange.Count <= 1)
                    {
                        UpdateShapeColor(shape, color, isFill);
                    }
                }                
            }
            else if (Sel.Type == WdSelectionType.wdSelectionNormal)
            {
                // For text, only fill requests act; an outline request (isFill false) leaves the
                // text unchanged, which matches outlineEnabled staying false for text.
                if (isFill)
                {
                    if (color != null)
                    {
                        Sel.Font.Fill.ForeColor.TintAndShade = 1;
                        Sel.Font.Fill.ForeColor.RGB = color.BGR;
                    }
                    else
                    {
                        // Clearing sets the text fill to white with no tint, rather than removing
                        // the fill.
                        Sel.Font.Fill.ForeColor.TintAndShade = 0.0f;
                        Sel.Font.Fill.ForeColor.RGB = 0xffffff;
                    }
                }
            }
            
        }

    }
}

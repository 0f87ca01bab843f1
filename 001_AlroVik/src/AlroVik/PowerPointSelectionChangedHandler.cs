/*
 * Mirrors the current PowerPoint selection into the task pane's colour controls and writes a
 * chosen spot colour back onto that selection. WindowSelectionChanged reads fill and outline
 * colours from shapes, table cells, table backgrounds or selected text. It looks each colour up in
 * the active presentation's spot colour palette and passes the result to the view.
 * SetSelectedObjectsColor walks the same kinds of selection and hands shapes and tables to
 * UpdateShapeColor and UpdateTableColor. The static isWindowSelectionChange flag is true only
 * while WindowSelectionChanged runs, and the update methods check it to hold back their Solid,
 * line-style and clearing steps.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using System.Security.Permissions;
using AlroVik.Windows;
using PrivoTec;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Drawing;
using Microsoft.Office.Core;


namespace AlroVik
{
    class PowerPointSelectionChangedHandler
    {
        /// <summary>
        /// While this is set, UpdateShapeColor and UpdateTableColor still apply a non-null colour.
        /// They skip making fills solid, changing mixed line styles and clearing colours.
        /// </summary>
        public static bool isWindowSelectionChange = false;
        /// <summary>
        /// These are reset to false at the start of each WindowSelectionChanged call and keep their
        /// last computed values after it returns.
        /// </summary>
        public static bool fillEnabled;
        public static bool outlineEnabled;

        /// <summary>
        /// Computes what the colour controls should show for Sel and pushes it to the view hosted
        /// in taskPane. A null Sel, or a selection type other than shapes or text, leaves both
        /// controls disabled and all colours unset. A spot colour number is reported only when the
        /// palette finds the BGR value and, for fills and lines, the element is visible. The raw
        /// BGR is reported either way.
        /// </summary>
        public static void WindowSelectionChanged(Microsoft.Office.Interop.PowerPoint.Selection Sel, CustomTaskPane taskPane)
        {
            isWindowSelectionChange = true;
            try
            {
                // The BGR values use -1 to mean nothing was read. A null colour number means no
                // matching visible spot colour was found.
                PrivoTecSpotColor color = null;
                bool isText = false;
                fillEnabled = false;
                string fillColor = null;
                int fillBGR = -1;
                outlineEnabled = false;
                string outlineColor = null;
                int outlineBGR = -1;


                if (Sel == null)
                {
                    fillEnabled = false;
                    fillColor = null;
                    fillBGR = -1;
                    outlineEnabled = false;
                    outlineColor = null;
                    outlineBGR = -1;
                }
                else
                {
                    // Each shape in the range overwrites the colours found so far, so the last
                    // shape wins. The view only receives the values when a single shape is
                    // selected, because of the count check further down.
                    if (Sel.Type == PpSelectionType.ppSelectionShapes)
                    {
                        fillEnabled = true;
                        outlineEnabled = true;
                        int bgrColor = 0;
                        foreach (Shape shape in Sel.ShapeRange)
                        {
							// Nothing later sets these back to true, so any chart in a multi-shape
							// selection keeps both controls disabled.
							if (shape.HasChart == MsoTriState.msoTrue)
							{
								fillEnabled = false;
								outlineEnabled = false;
							}
							else if (shape.HasTable == MsoTriState.msoTrue)
                            {
                                // Tables offer fill only. A selected cell's colour is shown; with no
                                // cell selected, the table background is.
                                outlineEnabled = false;
                                bool cellSelected = false;
                                Microsoft.Office.Interop.PowerPoint.Table table = shape.Table;
                                // Columns are walked first, then each column's cells. If several
                                // cells are selected, the last one met in that order sets the
                                // reported fill.
                                foreach (Microsoft.Office.Interop.PowerPoint.Column column in table.Columns)
                                {
                                    foreach (Microsoft.Office.Interop.PowerPoint.Cell cell in column.Cells)
                                    {
                                        if (cell.Selected)
                                        {
                                            cellSelected = true;
                                            Shape cellShape = cell.Shape;
                                            bgrColor = cellShape.Fill.ForeColor.RGB;
                                            fillBGR = bgrColor;
                                            color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                            // For example, a cell whose fill is hidden but whose
                                            // colour is in the palette still reports its BGR in
                                            // fillBGR, while fillColor stays null.
                                            if (color != null && cellShape.Fill.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                                            {
                                                fillColor = color.Number;
                                            }
                                            else
                                            {
                                                fillColor = null;
                                            }
                                        }
                                    }
                                }
                                if (!cellSelected)
                                {
                                    bgrColor = table.Background.Fill.ForeColor.RGB;
                                    fillBGR = bgrColor;
                                    color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                    if (color != null && table.Background.Fill.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        fillColor = color.Number;
                                    }
                                    else
                                    {
                                        fillColor = null;
                                    }
                                }
                            }
                            else
                            {
                                // Fill and outline are read independently. A visible fill with a
                                // hidden line yields a fill number and a null outline number,
                                // while outlineBGR still holds the line's colour.
                                bgrColor = shape.Fill.ForeColor.RGB;
                                fillBGR = bgrColor;
                                color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                if (color != null && shape.Fill.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                                {
                                    fillColor = color.Number;
                                }
                                else
                                {
                                    fillColor = null;
                                }

                                bgrColor = shape.Line.ForeColor.RGB;
                                outlineBGR = bgrColor;
                                color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                if (color != null && shape.Line.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                                {
                                    outlineColor = color.Number;
                                }
                                else
                                {
                                    outlineColor = null;
                                }
                            }
                        }
                    }
                    else if (Sel.Type == PpSelectionType.ppSelectionText)
                    {
                        foreach (Shape shape in Sel.ShapeRange)
                        {
                            if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                            {
                                // A count of zero means a caret with no characters selected. The
                                // colours then come from the shape that owns the text frame,
                                // reached through TextRange.Parent and then the frame's Parent.
                                if (Sel.TextRange.Count == 0)
                                {
                                    TextFrame textFrame = (TextFrame)Sel.TextRange.Parent;
                                    Shape textShape = (Shape)textFrame.Parent;
                                    fillEnabled = true;
                                    outlineEnabled = true;
                                    int bgrColor = textShape.Fill.ForeColor.RGB;
                                    fillBGR = bgrColor;
                                    color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                    if (color != null && textShape.Fill.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        fillColor = color.Number;
                                    }
                                    else
                                    {
                                        fillColor = null;
                                    }
                                    bgrColor = textShape.Line.ForeColor.RGB;
                                    outlineBGR = bgrColor;
                                    color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                    if (color != null && textShape.Line.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        outlineColor = color.Number;
                                    }
                                    else
                                    {
                                        outlineColor = null;
                                    }
                                }
                                else
                                {
                                    // With characters selected, the font colour is reported
                                    // through the fill control, and isText tells the view so.
                                    // Unlike the shape paths, no visibility check applies here.
                                    isText = true;
                                    fillEnabled = true;
                                    outlineEnabled = false;
                                    int bgrColor = Sel.TextRange.Font.Color.RGB;
                                    fillBGR = bgrColor;
                                    color = Palettes.SharedInstance(Sel.Application.ActivePresentation).CurrentSpotColorPalette.FindSpotColorByBGR(bgrColor);
                                    if (color != null)
                                    {
                                        fillColor = color.Number;
                                    }
                                    else
                                    {
                                        fillColor = null;
                                    }
                                    outlineColor = null;
                                    outlineBGR = -1;
                                }
                            }
                        }
                    }
                }
                // The pane's first hosted control is cast to an ElementHost, and that host's Child
                // to the MOTaskPaneView.
                if (taskPane != null)
                {
                    ElementHost e = (ElementHost)taskPane.Control.Controls[0];
                    if (e != null)
                    {
                        MOTaskPaneView view = (MOTaskPaneView)e.Child;
                        if (view != null)
                        {
                            // Selections of several shapes skip this call, so this handler does
                            // not update the view for them.
                            if (Sel == null || Sel.Type != PpSelectionType.ppSelectionShapes || Sel.ShapeRange.Count <= 1)
                            {
                                view.updateColorInfo(fillEnabled, fillColor, fillBGR, outlineEnabled, outlineColor, outlineBGR, isText);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Reset even when an exception escapes above, so the update methods leave their
                // guarded mode.
                isWindowSelectionChange = false;
            }
        }
        /// <summary>
        /// Applies color to a shape's fill when isFill is true, otherwise to its line. A non-null
        /// colour sets TintAndShade, the BGR value and visibility in every mode. Outside a
        /// selection change it first makes the fill solid, or turns a mixed line style into a
        /// single line. A null colour resets the fill or line to white and hides it, but only
        /// outside a selection change. Any exception from these Office calls is caught and
        /// discarded, so steps already done stay applied.
        /// </summary>
        private static void UpdateShapeColor(Shape shape, PrivoTecSpotColor color, bool isFill)
        {
            try
            {
                if (isFill)
                {
                    if (color != null && isWindowSelectionChange == false)
                    {
                        shape.Fill.Solid();
                    }
                    if (color != null)
                    {
                        shape.Fill.ForeColor.TintAndShade = 1;
                        // color.BGR goes unchanged into the same RGB property that
                        // WindowSelectionChanged reads and looks up with FindSpotColorByBGR.
                        shape.Fill.ForeColor.RGB = color.BGR;
                        shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                    }
                    else
                    {
                        if (isWindowSelectionChange == false)
                        {
                            shape.Fill.ForeColor.TintAndShade = 0;
                            shape.Fill.ForeColor.RGB = 0xffffff;
                            shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                        }
                    }
                }
                else
                {
                    if (color != null && isWindowSelectionChange == false && shape.Line.Style == Microsoft.Office.Core.MsoLineStyle.msoLineStyleMixed)
                    {
                        shape.Line.Style = Microsoft.Office.Core.MsoLineStyle.msoLineSingle;
                    }
                    if (color != null)
                    {
                        shape.Line.ForeColor.TintAndShade = 1;
                        shape.Line.ForeColor.RGB = color.BGR;
                        shape.Line.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                    }
                    else
                    {
                        if (isWindowSelectionChange == false)
                        {
                            shape.Line.ForeColor.TintAndShade = 0;
                            shape.Line.ForeColor.RGB = 0xffffff;
                            shape.Line.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            
        }

        /// <summary>
        /// Colours every selected cell through UpdateShapeColor, so the cells follow the same flag
        /// rules. With no cell selected it colours the table background instead. The background
        /// branch sets the fill whatever isFill is. Exceptions here are not caught.
        /// </summary>
        private static void UpdateTableColor(Microsoft.Office.Interop.PowerPoint.Table table, PrivoTecSpotColor color, bool isFill)
        {
            bool isCellSelected = false;
            foreach (Microsoft.Office.Interop.PowerPoint.Column column in table.Columns)
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Cell cell in column.Cells)
                {
                    if (cell.Selected)
                    {
                        UpdateShapeColor(cell.Shape, color, isFill);
                        isCellSelected = true;
                    }
                }
            }
            if (!isCellSelected)
            {
                if (color != null)
                {
                    table.Background.Fill.ForeColor.TintAndShade = 1;
                    table.Background.Fill.ForeColor.RGB = color.BGR;
                    table.Background.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                }
                else
                {
                    if (isWindowSelectionChange == false)
                    {
                        table.Background.Fill.ForeColor.TintAndShade = 0;
                        table.Background.Fill.ForeColor.RGB = 0xffffff;
                        table.Background.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                    }
                }
            }
        }
        /// <summary>
        /// Writes color onto the active window's selection, or clears it when color is null. The
        /// branches mirror WindowSelectionChanged. A caret in text targets the owning shape or its
        /// table, and a shape selection targets each shape or table. A character selection changes
        /// only the font colour, so an outline request there changes nothing.
        /// </summary>
        public static void SetSelectedObjectsColor(PrivoTecSpotColor color, bool isFill)
        {
            Microsoft.Office.Interop.PowerPoint.Selection Sel = Globals.ThisAddIn.Application.ActiveWindow.Selection;
            // This caret check has to come before the general text branch below, since both match
            // ppSelectionText.
            if (Sel.Type == PpSelectionType.ppSelectionText && Sel.TextRange.Count == 0)
            {
                TextFrame textFrame = (TextFrame)Sel.TextRange.Parent;
                Shape textShape = (Shape)textFrame.Parent;
                if (textShape.HasTable == MsoTriState.msoTrue)
                {
                    UpdateTableColor(textShape.Table, color, isFill);
                }
                else
                {
                    UpdateShapeColor(textShape, color, isFill);
                }
            }
            else if (Sel.Type == PpSelectionType.ppSelectionShapes)
            {
                foreach (Shape shape in Sel.ShapeRange)
                {
                    if (shape.HasTable == MsoTriState.msoTrue)
                    {
                        UpdateTableColor(shape.Table, color, isFill);
                    }
                    else
                    {
                        UpdateShapeColor(shape, color, isFill);
                    }
                }
            }
            else if (Sel.Type == PpSelectionType.ppSelectionText)
            {
                if (isFill)
                {
                    if (color != null)
                    {
                        Sel.TextRange.Font.Color.TintAndShade = 1;
                        Sel.TextRange.Font.Color.RGB = color.BGR;
                    }
                    else
                    {
                        // A null colour resets the font to white. Unlike the shape paths, this
                        // does not consult isWindowSelectionChange.
                        Sel.TextRange.Font.Color.TintAndShade = 0;
                        Sel.TextRange.Font.Color.RGB = 0xffffff;
                    }
                }
            }
        }
    }
}

/*
 * Remaps the colours of the shapes on every master, design and slide of a PowerPoint presentation
 * from the other spot colour palette to the current one. Update walks the title master, the slide
 * master, each design and then each slide. Masters and designs call each other, and the shape loop
 * calls the per-shape method. A visited-object list exists only for one walk; it stops the
 * master/design recursion and keeps a replacement picture from being processed twice. A shape
 * tagged with an existing EPS file is first regenerated through EPSModifier and swapped into the
 * old shape's place, and then its fill, line and text colours are remapped.
 */
using PrivoTec;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using GalsaLio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlroVik
{
    public class PresentationUpdater
    {
        /// <summary>
        /// The presentation that Update walks, also handed to Palettes and EPSModifier.
        /// </summary>
        private Presentation presentation;
        /// <summary>
        /// Objects already handled in the current walk; it is non-null only while
        /// UpdateAllColorsInPresentation runs, so the private walk methods must be reached through
        /// it.
        /// </summary>
        private List<Object> _updatingObjects;

        public PresentationUpdater(Presentation pres)
        {
            this.presentation = pres;
        }

        /// <summary>
        /// Each call starts a fresh walk with an empty visited list.
        /// </summary>
        public void Update()
        {
            this.UpdateAllColorsInPresentation(this.presentation);
        }


        /// <summary>
        /// shapes is the collection holding shp and receives any replacement picture. Each stage
        /// swallows its own exceptions, so a failing stage does not stop the ones after it.
        /// </summary>
        private void UpdateAllColorsInShape(Shapes shapes, Shape shp)
        {
            if (shp == null)
            {
                return;
            }
            if (_updatingObjects.Contains(shp))
            {
                return;
            }
            _updatingObjects.Add(shp);

            PrivoTecSpotColor newSpot = null;
            PrivoTecSpotColor otherSpot = null;

            try
            {
                // Only a shape whose tag names an existing file is rebuilt; other shapes go
                // straight to colour remapping.
                string epsPath = shp.Tags["BBOriginalEPS"];
                if (epsPath != null && System.IO.File.Exists(epsPath))
                {
                    // preserve effect etc.
                    bool hasFillColor = false;
                    int fillRGB = 0;
                    float fillTintAndShade = 1.0f;
                    MsoTriState fillVisible = MsoTriState.msoFalse;
                    bool hasLineColor = false;
                    int lineRGB = 0;

                    try
                    {
                        // RGB fill and line colours are read before the shape is replaced so they
                        // can be put back on the new picture; colours of any other type are not
                        // kept.
                        if (shp.Fill != null && shp.Fill.ForeColor != null && shp.Fill.ForeColor.Type == MsoColorType.msoColorTypeRGB)
                        {
                            hasFillColor = true;
                            fillRGB = shp.Fill.ForeColor.RGB;
                            fillTintAndShade = shp.Fill.ForeColor.TintAndShade;
                            fillVisible = shp.Fill.Visible;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    try
                    {
                        if (shp.Line != null && shp.Line.ForeColor != null && shp.Line.ForeColor.Type == MsoColorType.msoColorTypeRGB)
                        {
                            hasLineColor = true;
                            lineRGB = shp.Line.ForeColor.RGB;
                        }
                    }
                    catch (System.Exception)
                    {
                    }

                    EPSModifier modifier = new EPSModifier(epsPath, this.presentation);
                    // With a null result no picture is added, and the saved colours are written
                    // back onto the original shape.
                    string newEPSPath = modifier.Modify();
                    if (newEPSPath != null)
                    {
                        // The old stacking position is taken before the shape is deleted.
                        int pos = shp.ZOrderPosition;
                        // A width and height of -1 keep the picture at its own size, placed at the
                        // old shape's left and top.
                        Shape newShape = shapes.AddPicture(newEPSPath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, shp.Left, shp.Top, -1, -1);
                        // The tag is copied so a later Update can regenerate this picture from the
                        // same source file.
                        newShape.Tags.Add("BBOriginalEPS", epsPath);
                        // The new picture is marked visited so the shape loop skips it if met
                        // again; the old shape leaves the list before it is deleted.
                        _updatingObjects.Add(newShape);
                        _updatingObjects.Remove(shp);
                        shp.Delete();
                        // The picture arrives on top and is stepped back one place at a time; e.g.
                        // an old shape at 2 of 5 leaves the new picture at 5, which moves to 4, 3,
                        // then 2.
                        while (newShape.ZOrderPosition != pos)
                        {
                            newShape.ZOrder(MsoZOrderCmd.msoSendBackward);
                        }
                        shp = newShape;
                    }
                    // restore
                    if (hasFillColor)
                    {
                        // The tint is reset before the first RGB write and the saved tint is set
                        // before the second, so the fill ends with the saved RGB and saved tint.
                        shp.Fill.Solid();
                        shp.Fill.ForeColor.TintAndShade = 1.0f;
                        shp.Fill.ForeColor.RGB = fillRGB;
                        shp.Fill.ForeColor.TintAndShade = fillTintAndShade;
                        shp.Fill.ForeColor.RGB = fillRGB;
                        shp.Fill.Visible = fillVisible;
                    }
                    if (hasLineColor)
                    {
                        shp.Line.ForeColor.RGB = lineRGB;
                    }
                }
            }
            catch (System.Exception) {
            }

            try
            {
                // A colour equal to a spot in the other palette becomes the current palette's spot
                // with the same number; e.g. a fill matching spot N elsewhere takes the BGR of
                // spot N here. No match in either palette leaves the colour unchanged.
                if (shp.Fill != null && shp.Fill.ForeColor != null && shp.Fill.ForeColor.Type == MsoColorType.msoColorTypeRGB)
                {
                    otherSpot = Palettes.SharedInstance(this.presentation).FindSpotColorInOtherSpotColorPaletteByBGR(shp.Fill.ForeColor.RGB);
                    if (otherSpot != null)
                    {
                        newSpot = Palettes.SharedInstance(this.presentation).FindSpotColorByNumberInCurrentSpotColorPalette(otherSpot.Number);
                        if (newSpot != null)
                        {
                            shp.Fill.ForeColor.RGB = newSpot.BGR;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            try
            {
                // Line colour follows the same two-palette lookup as the fill.
                if (shp.Line != null && shp.Line.ForeColor != null && shp.Line.ForeColor.Type == MsoColorType.msoColorTypeRGB)
                {
                    otherSpot = Palettes.SharedInstance(this.presentation).FindSpotColorInOtherSpotColorPaletteByBGR(shp.Line.ForeColor.RGB);
                    if (otherSpot != null)
                    {
                        newSpot = Palettes.SharedInstance(this.presentation).FindSpotColorByNumberInCurrentSpotColorPalette(otherSpot.Number);
                        if (newSpot != null)
                        {
                            shp.Line.ForeColor.RGB = newSpot.BGR;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            try
            {
                // Text is remapped only when the whole text range's font colour reports the RGB
                // type.
                if (shp.HasTextFrame == MsoTriState.msoTrue && shp.TextFrame.TextRange.Font.Color.Type == MsoColorType.msoColorTypeRGB)
                {
                    otherSpot = Palettes.SharedInstance(this.presentation).FindSpotColorInOtherSpotColorPaletteByBGR(shp.TextFrame.TextRange.Font.Color.RGB);
                    if (otherSpot != null)
                    {
                        newSpot = Palettes.SharedInstance(this.presentation).FindSpotColorByNumberInCurrentSpotColorPalette(otherSpot.Number);
                        if (newSpot != null)
                        {
                            shp.TextFrame.TextRange.Font.Color.RGB = newSpot.BGR;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void UpdateAllColorsInShapes(Shapes shapes)
        {
            // The collection is 1-based; walking down from Count means replacing the shape at k
            // leaves the lower indices still to be visited in place.
            for (int k = shapes.Count; k > 0; k--)
                this.UpdateAllColorsInShape(shapes, shapes[k]);
        }

        private void UpdateAllColorsInDesign(Design dsg)
        {
            // Designs and masters point at each other, so the visited check ends the mutual
            // recursion.
            if (!_updatingObjects.Contains(dsg)) {
                _updatingObjects.Add(dsg);
                this.UpdateAllColorsInMaster(dsg.SlideMaster);
            }
        }

        private void UpdateAllColorsInMaster(Master mst)
        {
            if (!_updatingObjects.Contains(mst))
            {
                _updatingObjects.Add(mst);
                // The master's shapes are handled before its design, whose call back to this
                // master is then skipped.
                this.UpdateAllColorsInShapes(mst.Shapes);
                this.UpdateAllColorsInDesign(mst.Design);
            }
        }

        private void UpdateAllColorsInPresentation(Presentation Pres)
        {
            if (Pres == null)
            {
                return;
            }
            
            _updatingObjects = new List<object>();
            
            // Masters and designs are handled before slide shapes.
            if (Pres.HasTitleMaster == MsoTriState.msoTrue)
            {
                this.UpdateAllColorsInMaster(Pres.TitleMaster);
            }
            this.UpdateAllColorsInMaster(Pres.SlideMaster);

            foreach (Microsoft.Office.Interop.PowerPoint.Design dsg in Pres.Designs)
            {
                this.UpdateAllColorsInDesign(dsg);
            }

            foreach (Slide sld in Pres.Slides)
			{
				this.UpdateAllColorsInShapes(sld.Shapes);
			}

            // After the walk the list holds no shape, master or design references.
            _updatingObjects.Clear();
            _updatingObjects = null;
        }
    }
}

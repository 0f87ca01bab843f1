/*
 * Recolors a Word document's shapes and text by mapping each color found in one spot color palette
 * to the entry with the same number in the current palette. Update walks the shapes from last to
 * first and then, when the add-in flags allow, the document characters; UpdateText does the
 * characters only. _updatingObjects lives for one such pass and keeps any object from being
 * handled twice. Character work runs on a background thread that posts each font change and each
 * progress window change to the main thread through RunLoop, so it finishes after Update or
 * UpdateText has returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlroVik.Windows;
using Word=Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using PrivoTec;
using System.IO;
using AlraLio;

namespace AlroVik
{
    // This class takes a presentation and scans it for ZENVIRA colors, updating them as necessary
    public partial class PresentationUpdater
    {
        /// <summary>
        /// The document every pass works on; it is also passed to Palettes.SharedInstance and to
        /// EPSModifier.
        /// </summary>
        private Word.Document document;
        private Scheduler scheduler = new Scheduler();
        /// <summary>
        /// Objects already handled in the current pass. UpdateAllColorsInPresentation and
        /// UpdateAllColorsInText create it and set it to null when they end, so
        /// UpdateAllColorsInChars and UpdateAllColorsInShape must only run inside one of those
        /// passes.
        /// </summary>
        private List<Object> _updatingObjects;

        public PresentationUpdater(Microsoft.Office.Interop.Word.Document pres)
        {
            this.document = pres;
        }

        // MARK: Public methods

        public void Update()
        {
            this.UpdateAllColorsInPresentation(this.document);
        }

        public void UpdateText()
        {
            this.UpdateAllColorsInText(this.document);
        }

    /// <summary>
    /// Starts recoloring every character in c and returns at once, because the scan finishes later
    /// on its own thread. A null collection, or one already handled in this pass, is skipped.
    /// </summary>
    private void UpdateAllColorsInChars(Microsoft.Office.Interop.Word.Characters c)
    {
        if (c == null)
        {
            return;
        }
        if (_updatingObjects.Contains(c))
        {
            return;
        }
        _updatingObjects.Add(c);


        // These are shared by every block this call queues. Each block overwrites them before use,
        // and all blocks run one at a time on the main thread, so their uses do not interleave.
        PrivoTecSpotColor newColor = null;
        PrivoTecSpotColor color = null;

        PrivoTecBase.Log("UpdateAllColorsInChars");
        DateTime dt = DateTime.Now;
        PrivoTecBase.Log(dt.ToString() + ": Start");

        Microsoft.Office.Interop.Word.WdColor bgr = Microsoft.Office.Interop.Word.WdColor.wdColorAutomatic;

        // The enumerator is made here but advanced only by the worker thread. Reset puts it before
        // the first character.
        IEnumerator it = c.GetEnumerator();
        it.Reset();

        // Create an on-screen progress indicator so the user knows what's going on
        AlroVik.Windows.PrintProgressWindow progressWindow = new AlroVik.Windows.PrintProgressWindow();

        progressWindow.Title = GalsaLio.Properties.Resources.Update_Text_Colors;
        // The worker only enumerates and counts. Each step queues one block that moves the bar and
        // one that recolors, so font changes happen on the main thread in enumeration order.
        System.Threading.Thread aThread = new System.Threading.Thread(delegate ()
        {
            int total;
            int value;

            {
                double progress = 0f;
                bool searchIsCancelled = false;
                total = c.Count;
                value = 0;
                
                // This block is queued first, so it runs first. ShowDialog blocks inside it, and
                // the blocks queued later run from the dialog's message loop until Dismiss closes
                // it.
                RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate()
                                                    {
                                                        progressWindow.TextLabel.Content = GalsaLio.Properties.Resources.Processing_ZENVIRA_colors_in_text_objects;
                                                        progressWindow.progressBar.IsIndeterminate = true;

                                                        progressWindow.cancelDelegate = delegate()
                                                        {
                                                            // Updates already queued see the flag and do
                                                            // nothing, and the worker stops queueing.
                                                            searchIsCancelled = true;
                                                        };

                                                       progressWindow.ShowDialog();
                                                     });

                // Switches the bar from indeterminate to a 0 to 100 scale before any step reports
                // progress.
                RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate ()
                                                                {
                                                                    progressWindow.progressBar.IsIndeterminate = false;
                                                                    progressWindow.progressBar.Minimum = 0.0f;
                                                                    progressWindow.progressBar.Maximum = 100.0f;
                                                                    progressWindow.progressBar.Value = 0.0f;
                                                                });

                
                while (it.MoveNext())
                {
                    value += 1;
                    // This is the fraction done, from 0 to 1. With 200 characters, the 50th gives
                    // 50 / 200 = 0.25, which the bar shows as 25.
                    progress = (double)value / (double)total;

                    RunLoop.RunLoopDelegate myBlock;
                    // The block reads progress when it runs, not when it is queued, so the bar
                    // shows the latest value the worker has reached by then.
                    myBlock = delegate()
                                    {
                                         progressWindow.progressBar.Value = progress * 100.0;
                                    };

                    RunLoop.PerformFunctionAsynchronouslyOnMainThread(myBlock);

                    // range is declared inside the loop body, so each recolor block keeps its own
                    // character range.
                    Microsoft.Office.Interop.Word.Range range = (Microsoft.Office.Interop.Word.Range)it.Current;

                    myBlock = delegate()
                                {
                                    if (searchIsCancelled)
                                        return;
                                    if (range != null)
                                    {
                                        bgr = range.Font.Color;
                                    }
                                    else
                                    {
                                        bgr = Microsoft.Office.Interop.Word.WdColor.wdColorAutomatic;
                                    }

                                    // Automatic and 0 colors are left alone. For example, a
                                    // character whose color matches entry number N in the other
                                    // palette gets the BGR of entry N in the current palette; if
                                    // the current palette has no entry N, the character keeps its
                                    // color.
                                    if (bgr != Word.WdColor.wdColorAutomatic && ((int)bgr != 0))
                                    {
                                        if (((int)bgr) != 0)
                                        {
                                            color = Palettes.SharedInstance(this.document)
                                                .FindSpotColorInOtherSpotColorPaletteByBGR((int)bgr);
                                        }
                                        else
                                        {
                                            color = null;
                                        }

						                if (color != null)
                                        {
							                newColor = Palettes.SharedInstance(this.document)
                                                .FindSpotColorByNumberInCurrentSpotColorPalette(color.Number);

							                if (newColor != null)
                                            {
								                // The palette's BGR integer is cast back to WdColor
								                // to set the font.
								                range.Font.Color = (Microsoft.Office.Interop.Word.WdColor)newColor.BGR;
							                }
						                }
                                    }
                                 };

                    RunLoop.PerformFunctionAsynchronouslyOnMainThread(myBlock);

                   // Stops queueing once cancel is set; blocks already queued return early on the
                   // same flag.
                   if (searchIsCancelled)
                       break;
                }
                

                // Both closing blocks are queued behind every recolor block, so the dialog closes
                // only after the last of them has run.
                RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate()
                                                                    {
                                                                       progressWindow.progressBar.IsIndeterminate = true;
                                                                    });

                RunLoop.PerformFunctionAsynchronouslyOnMainThread(delegate()
                                                                 {
                                                                     progressWindow.Dismiss();
                                                                  });
            }

            // This logs when the worker has finished queueing, not when the queued blocks have
            // finished running.
            dt = DateTime.Now;
            PrivoTecBase.Log(dt.ToString() + ": End");

            Globals.ThisAddIn.Application.ScreenRefresh();

        });
        aThread.Start();
    }

    // takes a Shape and updates and ZENVIRA colors in the picture file that the shape references
    void UpdateAllColorsInShape(Microsoft.Office.Interop.Word.Shapes shapes, Microsoft.Office.Interop.Word.Shape shp)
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
        
        PrivoTecSpotColor newColor = null;
        PrivoTecSpotColor color = null;

        Microsoft.Office.Interop.Word.TextFrame tf = null;
        try
        {
            tf = shp.TextFrame;
            // Text is handled only under the same add-in flags that UpdateAllColorsInPresentation
            // checks before doing the document text.
            if (tf.HasText != 0)
            {
                if (Globals.ThisAddIn.PrivoTecPrintingEnabled && Globals.ThisAddIn.TextSearchEnabled && !Globals.ThisAddIn.JustOpening)
                {
                    this.UpdateAllColorsInChars(tf.TextRange.Characters);
                }
            }
        }
        catch (Exception)
        {
        }

        try
        {
            // The shape's Name is read as a file path; the picture is rewritten and swapped only
            // when such a file exists.
            String path = shp.Name;
            if (path != null)
            {
                if (File.Exists(path))
                {
                    // Fill and line RGB are saved before the swap, because the new picture shape
                    // is created without them.
                    bool hasFill = false;
                    int fillRGB = 0;
                    bool hasLine = false;
                    int lineRGB = 0;

                    try
                    {
                        if ((shp.Fill != null) && (shp.Fill.ForeColor != null) && (shp.Fill.ForeColor.Type == MsoColorType.msoColorTypeRGB))
                        {
                            hasFill = true;
                            fillRGB = shp.Fill.ForeColor.RGB;
                        }
                    }
                    catch (Exception )
                    {
                    }

                    try
                    {
                        if ((shp.Line != null) && (shp.Line.ForeColor != null) && (shp.Line.ForeColor.Type == MsoColorType.msoColorTypeRGB))
                        {
                            hasLine = true;
                            lineRGB = shp.Line.ForeColor.RGB;
                        }
                    }
                    catch (Exception )
                    {
                    }


                    EPSModifier modifier = new EPSModifier(path, document);
                    // A null name means no replacement: the original shape stays, and only its
                    // colors are remapped below.
                    String modifiedName = modifier.Modify();
                    if (modifiedName != null)
                    {
                        int z = shp.ZOrderPosition;
                        // The picture is embedded rather than linked, at the old shape's left and
                        // top, with width, height and anchor left to Word.
                        Microsoft.Office.Interop.Word.Shape newShape = shapes.AddPicture(modifiedName, Microsoft.Office.Core.MsoTriState.msoFalse,
                        Microsoft.Office.Core.MsoTriState.msoTrue, shp.Left, shp.Top, Type.Missing, Type.Missing, Type.Missing);
                        // Keeping the path as the name lets a later pass read the file path from
                        // this shape again.
                        newShape.Name = path;
                        // The new shape is marked as handled so that this pass does not process it
                        // again, and the deleted shape is dropped from the list.
                        _updatingObjects.Add(newShape);
                        _updatingObjects.Remove(shp);
                        shp.Delete();

                        // Sends the shape backward one step at a time; this stops once the saved
                        // position is reached, or when a step no longer moves it (another layer).
                        int lastZ = -1;
                        while (newShape.ZOrderPosition != z && newShape.ZOrderPosition != lastZ)
                        {
                            // For example, with a saved position of 3 and a new shape at 7, it
                            // steps 7, 6, 5, 4 and stops at 3.
                            lastZ = newShape.ZOrderPosition;
                            newShape.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoSendBackward);
                        }

                        // The remaining steps work on the replacement.
                        shp = newShape;
                    }


                    // Saved colors go back onto whichever shape is now current, the original or
                    // its replacement.
                    if ((hasFill == true))
                    {
                        shp.Fill.Solid();
                        // TintAndShade is cleared (0, neither lighter nor darker) before RGB, so the
                        // restored RGB value is applied last and shows as saved.
                        shp.Fill.ForeColor.TintAndShade = 0.0f;
                        shp.Fill.ForeColor.RGB = fillRGB;
                    }

                    if ((hasLine == true))
                    {
                        shp.Line.ForeColor.RGB = lineRGB;
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        try
        {
            // Fill and then line are remapped the same way as text: looked up by color value in
            // the other palette, then by the same number in the current palette.
            if ((shp.Fill != null) && (shp.Fill.ForeColor != null) && (shp.Fill.ForeColor.Type == MsoColorType.msoColorTypeRGB))
            {
                color = Palettes.SharedInstance(this.document).FindSpotColorInOtherSpotColorPaletteByBGR(shp.Fill.ForeColor.RGB);

                if (color != null)
                {
                    newColor = Palettes.SharedInstance(this.document).FindSpotColorByNumberInCurrentSpotColorPalette(color.Number);
                    if (newColor != null)
                    {
                        shp.Fill.ForeColor.RGB = newColor.BGR;
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        try
        {
            if ((shp.Line != null) && (shp.Line.ForeColor != null) && (shp.Line.ForeColor.Type == MsoColorType.msoColorTypeRGB))
            {
                color = Palettes.SharedInstance(this.document).FindSpotColorInOtherSpotColorPaletteByBGR(shp.Line.ForeColor.RGB);

                if (color != null)
                {
                    newColor = Palettes.SharedInstance(this.document).FindSpotColorByNumberInCurrentSpotColorPalette(color.Number);

                    if (newColor != null)
                    {
                        shp.Line.ForeColor.RGB = newColor.BGR;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    // walks from the last shape to the first, so replaced shapes do not move the ones still to be visited
    void UpdateAllColorsInShapes(Microsoft.Office.Interop.Word.Shapes shapes)
    {
        // Shapes are indexed from 1 to Count.
        for (int k = shapes.Count; k > 0; k--)
            this.UpdateAllColorsInShape(shapes, shapes[k]);
    }

    // scans and updates all ZENVIRA colors in a presentation
    void UpdateAllColorsInPresentation(Microsoft.Office.Interop.Word.Document Doc)
    {
        if (Doc == null)
        {
            return;
        }

        // A fresh list for each pass. The character thread started inside keeps running after this
        // method clears the list, and that thread never reads it.
        _updatingObjects = new List<object>();
        this.UpdateAllColorsInShapes(Doc.Shapes);
        // Text is skipped while the document is just opening or when printing or text search is
        // off.
        if (Globals.ThisAddIn.PrivoTecPrintingEnabled && Globals.ThisAddIn.TextSearchEnabled && !Globals.ThisAddIn.JustOpening)
        {
            this.UpdateAllColorsInChars(Doc.Characters);
        }
        _updatingObjects.Clear();
        _updatingObjects = null;
    }

    // updates all ZENVIRA colors in the document text only
    void UpdateAllColorsInText(Microsoft.Office.Interop.Word.Document Doc)
    {
        if (Doc == null)
        {
            return;
        }
        _updatingObjects = new List<object>();
        this.UpdateAllColorsInChars(Doc.Characters);
        _updatingObjects.Clear();
        _updatingObjects = null;
    }
    }
}

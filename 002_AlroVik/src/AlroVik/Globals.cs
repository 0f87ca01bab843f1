/*
 * Holds add-in-wide objects in static properties. ThisAddIn and Factory can each be assigned a
 * non-null value only once, and Ribbons is built lazily from Factory. So Factory must be set
 * before Ribbons is first read.
 */
namespace AlroVik {
    using System;
    using AlroVik.Windows;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Office = Microsoft.Office.Core;
    

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class Globals {
        
        private Globals() {
        }
        
        internal static ThisAddIn ThisAddIn {
            get {
                return _ThisAddIn;
            }
            // Write-once rule: assigning null while empty leaves it empty; any assignment after a
            // value is stored throws NotSupportedException. The Factory setter below follows the
            // same rule.
            set {
                if ((_ThisAddIn == null)) {
                    _ThisAddIn = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static Microsoft.Office.Tools.Factory Factory {
            get {
                return _factory;
            }
            set {
                if ((_factory == null)) {
                    _factory = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static ThisRibbonCollection Ribbons {
            get {
                // The first read builds the collection from Factory's ribbon factory and caches
                // it. If Factory is still null at that point, this throws NullReferenceException.
                if ((_ThisRibbonCollection == null)) {
                    _ThisRibbonCollection = new ThisRibbonCollection(Globals.Factory.GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
    }
}

/*
 * Returns the add-in's ZenviraRibbon instance, looked up in the ribbon collection by its type.
 */
namespace AlroVik.Windows
{
    internal partial class ThisRibbonCollection
    {
        internal ZenviraRibbon ZenviraRibbon
        {
            get
            {
                return this.GetRibbon<ZenviraRibbon>();
            }
        }
    }
}

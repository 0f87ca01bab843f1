namespace AlroVik.Utils.License
{
    /// <summary>
    /// A licence of type T: GetLicense is true when the add-in may run.
    /// </summary>
    public interface ILicenseUtility<T>
    {
        bool GetLicense();
    }
}

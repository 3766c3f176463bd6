namespace Application.TORRALIX.Common.ValueConverters
{
    /// <summary>
    /// Converts one value into another; input and output are untyped objects.
    /// </summary>
    public interface IValueConverter
    {
        /// <summary>
        /// Takes and returns object, so each implementation must check the runtime type itself.
        /// </summary>
        object Convert(object value);
    }
}

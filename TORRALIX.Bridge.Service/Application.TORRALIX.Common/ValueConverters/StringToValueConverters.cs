/*
 * Parses a value's string form into a uint or float, returning zero when the value is null or
 * unparsable; for example "-3" gives 0u.
 */
namespace Application.TORRALIX.Common.ValueConverters
{
    public sealed class StringToUintValueConverter : IValueConverter
    {
        public object Convert(object value)
        {
            return value is not null && uint.TryParse(value.ToString(), out var val) ? val : 0u;
        }
    }

    public sealed class StringToFloatValueConverter : IValueConverter
    {
        public object Convert(object value)
        {
            // float.TryParse uses the current culture, so whether "1,5" parses depends on the
            // locale.
            return value is not null && float.TryParse(value.ToString(), out var val) ? val : 0.0F;
        }

    }

}

/*
 * Turns any value into a boolean that is true exactly when the value is non-null.
 */
using Application.TORRALIX.Common.ValueConverters;

using System;

namespace Application.TORRALIX.Common.Converters
{
    public class ResultToBooleanConverter : IValueConverter
    {
        public object? Convert(object value)
        {
            return value is not null;
        }
    }
}

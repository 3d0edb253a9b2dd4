using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SYMENIA.VSIX.WPFSupport
{
    /// <summary>
    /// Joins the bound values into one list of tree children: a collection stays live (CollectionContainer), a
    /// single object is added as it is.
    /// </summary>
    public class CompositeCollectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new CompositeCollection();
            foreach (var value in values)
            {
                if (value is IEnumerable collection && !(value is string))
                {
                    result.Add(new CollectionContainer { Collection = collection });
                }
                else if (value != null && value != DependencyProperty.UnsetValue)
                {
                    result.Add(value);
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

/*
 * Supplies small WPF helpers: a resource dictionary that also carries a Condition string, a
 * converter that wraps a value in a one-item list and unwraps it back, and a way to map one enum's
 * value onto another enum by member name.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYMENIA.VSIX.WPFSupport
{
    public class ConditionalResourceDictionary : ResourceDictionary
    {
        public ConditionalResourceDictionary()
        {
        }
        
        public string Condition { get; set; }
    }

    public class ConvertToCollection : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new List<object>{ value };
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a List<object>, or an empty list, converts back to null.
            return (value is List<object> list) ? list.FirstOrDefault() : null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets XAML use this class inline as a converter, with
            // no separate resource declaration.
            return this;
        }
    }

    internal static class Converters
    {
        public static TResult ConvertEnum<TResult>(System.Enum source) where TResult : struct
        {
            // Matching goes by the member's name, not its number, so a source value Red becomes
            // TResult.Red whatever numbers the two enums give it.
            if (Enum.TryParse(source.ToString(), out TResult result))
                return result;
            throw new Exception(string.Format(Resources.Exception_UnknownEnumValue, source.ToString(), source.GetType().Name));
        }
    }
}

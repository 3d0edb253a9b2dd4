/*
 * Defines an attached property, HoverBrush, that XAML can set on any UIElement, defaulting to
 * LightSkyBlue when unset. The static Set/Get pair follows the naming WPF needs to resolve the
 * attached syntax, and both accessors assert that the element is not null first.
 */
using Microsoft;
using System.Windows;
using System.Windows.Media;

namespace SYMENIA.VSIX.AttachedProperties
{
    public class SliderToggleButton
    {
        /// <summary>
        /// Registering with this class as owner makes the XAML name SliderToggleButton.HoverBrush,
        /// and the metadata default is what GetHoverBrush returns for any element that never set a
        /// value.
        /// </summary>
        public static readonly DependencyProperty HoverBrushProperty =
            DependencyProperty.RegisterAttached(
                "HoverBrush",
                typeof(Brush),
                typeof(SliderToggleButton),
                new PropertyMetadata(Brushes.LightSkyBlue));

        public static void SetHoverBrush(UIElement element, Brush value)
        {
            Assumes.NotNull(element);
            element.SetValue(HoverBrushProperty, value);
        }
        public static Brush GetHoverBrush(UIElement element)
        {
            Assumes.NotNull(element);
            return (Brush)element.GetValue(HoverBrushProperty);
        }
    }
}

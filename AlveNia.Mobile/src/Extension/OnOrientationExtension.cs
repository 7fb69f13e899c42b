/*
 * Supplies a XAML value that follows the device's orientation. ProvideValue reads the target
 * BindableProperty from the service provider. It returns a Binding to IsLandscape on one shared
 * OrientationSource, and the binding's OrientationConverter holds both values. The source raises
 * PropertyChanged whenever the main display info changes, so each binding reads IsLandscape again
 * and the converter picks the matching value. String values are parsed into the target type each
 * time the binding converts, not when the markup is read.
 */
using System.ComponentModel;
using System.Globalization;

namespace AlveNia.Mobile.Extension
{
    /// <summary>
    /// A binding that gives Portrait or Landscape after the display's orientation, and follows its
    /// changes. A string value is converted to the target property's type; a value left unset gives
    /// the property's default. An unknown orientation (e.g. a 0×0 display) counts as portrait.
    /// </summary>
    [RequireService([typeof(IProvideValueTarget)])]
    public class OnOrientationExtension : IMarkupExtension<BindingBase>
    {
        public object Portrait { get; set; }

        public object Landscape { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            // This is null when the service or target is missing or the target is not a
            // BindableProperty; unset values then fall back to null instead of a default.
            var property = (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetProperty as BindableProperty;
            return new Binding(nameof(OrientationSource.IsLandscape), source: OrientationSource.Instance,
                converter: new OrientationConverter(Portrait ?? property?.DefaultValue, Landscape ?? property?.DefaultValue));
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        private sealed class OrientationSource : INotifyPropertyChanged
        {
            /// <summary>
            /// Created once and shared by every binding; its constructor subscribes to display
            /// changes and the subscription is never undone.
            /// </summary>
            public static readonly OrientationSource Instance = new();

            private OrientationSource()
            {
                // Only the property name is raised; each binding then reads IsLandscape again to
                // get the current value.
                DeviceDisplay.Current.MainDisplayInfoChanged += (_, _) => PropertyChanged?.Invoke(this, new(nameof(IsLandscape)));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsLandscape
            {
                get
                {
                    var info = DeviceDisplay.Current.MainDisplayInfo;
                    // Example: Unknown with Width 1920 and Height 1080 gives true; Unknown with
                    // Width 800 and Height 1200 gives false.
                    return info.Orientation == DisplayOrientation.Landscape
                        || (info.Orientation == DisplayOrientation.Unknown && info.Width > info.Height);
                }
            }
        }

        private sealed class OrientationConverter(object portrait, object landscape) : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding passes IsLandscape as value; anything but a boxed true, including
                // null, selects the portrait value.
                var result = value is true ? landscape : portrait;
                // Non-string values, including null, pass through unchanged, and so do strings
                // bound to string or object targets.
                if (result is not string text || targetType == typeof(string) || targetType == typeof(object))
                    return result;

                // Row and column definition collections use their MAUI converters directly, e.g.
                // "Auto,*" for rows; other types use whatever converter TypeDescriptor finds.
                TypeConverter converter = targetType == typeof(RowDefinitionCollection) ? new RowDefinitionCollectionTypeConverter()
                    : targetType == typeof(ColumnDefinitionCollection) ? new ColumnDefinitionCollectionTypeConverter()
                    : TypeDescriptor.GetConverter(targetType);
                // Parsing uses the invariant culture, not the binding's culture, so "1.5" means
                // one and a half in any locale.
                return converter.ConvertFromInvariantString(text);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}

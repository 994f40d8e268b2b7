using System;
using System.Windows;
using System.Windows.Controls;

using NationalInstruments.Composition;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.DataTypes;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    ///  A subclass of the default value control selector that adds support for string channels
    /// </summary>
    public class ChannelTemplateSelector : DefaultTypedValueControlDataTemplateSelector
    {
        /// <summary>
        /// Function to select the data template based on the data
        /// </summary>
        /// <param name="item"> the data value stored in the viewmodel object</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A new ResourceDictionary is loaded from this pack URI on every call to
            // SelectTemplate.
            var resources = new ResourceDictionary
            {
                Source =
                    new Uri("pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Shell/ChannelTypedValueControlTemplate.xaml",
                        UriKind.RelativeOrAbsolute)
            };

            var provider = GetValueProviderFromDataContext(item);
            if (provider != null)
            {
                // Only string-typed values get the channel dictionary's template. Everything else,
                // and items with no provider, use the base selector.
                if (provider.ValueType.Equals(NITypes.String))
                {
                    return (DataTemplate)resources[StringTemplateId];
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}

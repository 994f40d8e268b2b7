using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    using DataTypes = global::NationalInstruments.DataTypes;

    /// <summary>
    /// Default TypedValueControl selector
    /// </summary>
    public class DefaultTypedValueControlDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The template id for Boolean
        /// </summary>
        public static readonly string BooleanTemplateId = "BooleanTemplate";

        /// <summary>
        /// The template id for Double
        /// </summary>
        public static readonly string DoubleTemplateId = "DoubleTemplate";

        /// <summary>
        /// The template id for Single
        /// </summary>
        public static readonly string SingleTemplateId = "SingleTemplate";

        /// <summary>
        /// The template id for String
        /// </summary>
        public static readonly string StringTemplateId = "StringTemplate";

        /// <summary>
        /// The template id for U32
        /// </summary>
        public static readonly string U32TemplateId = "U32Template";

        /// <summary>
        /// The template id for I32
        /// </summary>
        public static readonly string I32TemplateId = "I32Template";

        /// <summary>
        /// The template id for I16
        /// </summary>
        public static readonly string I16TemplateId = "I16Template";

        /// <summary>
        /// The template id for U16
        /// </summary>
        public static readonly string U16TemplateId = "U16Template";

        /// <summary>
        /// The template id for U8
        /// </summary>
        public static readonly string U8TemplateId = "U8Template";

        /// <summary>
        /// The template id for I8
        /// </summary>
        public static readonly string I8TemplateId = "I8Template";

        /// <summary>
        /// The template id for U64
        /// </summary>
        public static readonly string U64TemplateId = "U64Template";

        /// <summary>
        /// The template id for I64
        /// </summary>
        public static readonly string I64TemplateId = "I64Template";

        /// <summary>
        /// Select a template for the given item
        /// </summary>
        /// <param name="item">the current value</param>
        /// <param name="container">the parent UI element</param>
        /// <returns>the selected DataTemplate</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var uriAuth = new Uri("pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Shell/DefaultTypedValueControlTemplates.xaml", UriKind.RelativeOrAbsolute);
            ResourceDictionary resourceDictionary = new ResourceDictionary { Source = uriAuth };

            var valueProvider = GetValueProviderFromDataContext(item);

            if (valueProvider != null)
            {
                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Boolean))
                {
                    return (DataTemplate)resourceDictionary[BooleanTemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Double))
                {
                    return (DataTemplate)resourceDictionary[DoubleTemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Single))
                {
                    return (DataTemplate)resourceDictionary[SingleTemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Int16))
                {
                    return (DataTemplate)resourceDictionary[I16TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.UInt16))
                {
                    return (DataTemplate)resourceDictionary[U16TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.UInt32))
                {
                    return (DataTemplate)resourceDictionary[U32TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Int32))
                {
                    return (DataTemplate)resourceDictionary[I32TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.UInt64))
                {
                    return (DataTemplate)resourceDictionary[U64TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Int64))
                {
                    return (DataTemplate)resourceDictionary[I64TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.UInt8))
                {
                    return (DataTemplate)resourceDictionary[U8TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.Int8))
                {
                    return (DataTemplate)resourceDictionary[I8TemplateId];
                }

                if (valueProvider.ValueType.Equals(DataTypes.NITypes.String))
                {
                    return (DataTemplate)resourceDictionary[StringTemplateId];
                }
            }

            return (DataTemplate)resourceDictionary[DoubleTemplateId];
        }

        /// <summary>
        /// Gets the INotifyingTypedValueProvider from the data context
        /// </summary>
        /// <param name="dataContext">the datacontext for the current element</param>
        /// <returns>The value provider</returns>
        protected INotifyingTypedValueProvider GetValueProviderFromDataContext(object dataContext)
        {
            var provider = dataContext as INotifyingTypedValueProvider;

            if (provider == null)
            {
                var propertyDescriptorDataContext = dataContext as NationalInstruments.Controls.Primitives.Tables.PropertyDescriptorDataContext;

                if (propertyDescriptorDataContext != null)
                {
                    provider = propertyDescriptorDataContext.Value as INotifyingTypedValueProvider;
                }
            }

            return provider;
        }
    }
}

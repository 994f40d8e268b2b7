#pragma warning disable
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.PropertyPages;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.DataTypes;

namespace NationalInstruments.VeriStand.SourceModel.LoggingSpecification
{
   /// <summary>
   /// A model that holds onto information about a logging specification.
   /// </summary>
   [DebuggerDisplay("LoggingSpecificationModel = {Name.ToString()}")]
   public sealed class LoggingSpecificationModel : MergeableDefinition
   {
      #region Data Members

      /// <summary>
      /// Default description to be used when the user does not create their own description.
      /// </summary>
      public static readonly string DefaultDescription = string.Empty;

      /// <summary>
      /// The element name for this model.
      /// </summary>
      public const string ElementName = "LoggingSpecification";

      /// <summary>
      /// The XML namespace of this model's element.
      /// </summary>
      private const string ElementNamespace = "http://www.ni.com/VeriStand";

      /// <summary>
      /// The logging configuration for this model.
      /// </summary>
      LoggingConfigurationModel _loggingConfiguration;
      #endregion

      #region Public Members

      #region Persistence

      /// <summary>
      /// Gets the fully qualified name of this element when saved.
      /// </summary>
      /// <value>The XML element name.</value>
      public override XName XmlElementName { get { return XName.Get(ElementName, ElementNamespace); } }
      #endregion

      /// <summary>
      /// The binding keyword for this model's element.
      /// </summary>
      /// <value>The binding keyword for this definition.</value>
      public static BindingKeyword BindingKeyword
      {
         get
         {
            return new BindingKeyword(ElementName, ElementNamespace);
         }
      }

      /// <summary>
      /// The method that will be used to create an instance of this model.
      /// </summary>
      /// <param name="elementCreateInfo">Creation info for the element.</param>
      /// <returns>The newly created model.</returns>
      [XmlParserFactoryMethod(ElementName, ElementNamespace)]
      [ExportDefinitionFactory(ElementName, ElementNamespace)]
      public static LoggingSpecificationModel Create(IElementCreateInfo elementCreateInfo)
      {
         // Without a host the model is constructed directly, and InitializeLoggingConfiguration
         // then creates nothing until Host is set, because it requires a non-null Host.
         LoggingSpecificationModel result = elementCreateInfo.Host == null ? new LoggingSpecificationModel() : elementCreateInfo.Host.CreateInstance<LoggingSpecificationModel>();
         result.Initialize(elementCreateInfo);
         return result;
      }

      /// <summary>
      /// Initializes this model with the requested element creation info.
      /// </summary>
      /// <param name="info">Info required to build an element.</param>
      protected override void Initialize(IElementCreateInfo info)
      {
         base.Initialize(info);
         // While parsing, the configuration may still arrive as a parsed child, so creating a
         // default is deferred until after parsing. Creating it now would only see it replaced
         // when the parsed child is added.
         if (info.ForParse)
         {
            // The fixup runs after all children are parsed. It creates a default configuration
            // only when the file held none, since InitializeLoggingConfiguration keeps an existing
            // one.
            info.FixupRegistrar.RegisterPostParseFixup(this, (model, services) =>
                {
                   // Initializes the sub-model once parsing has finished.
                   InitializeLoggingConfiguration();
                });
         }
         else
         {
            //set up brand new model.
            PlatformInitializeNew();
         }
      }

      /// <summary>
      /// Gets the type of model definition this is.
      /// </summary>
      /// <value>The model definition type.</value>
      public override BindingKeyword ModelDefinitionType
      {
         get
         {
            return BindingKeyword;
         }
      }

      /// <summary>
      /// Allows the definition type selector to decide whether or not to create a default parent namespace for this model type.
      /// </summary>
      /// <value>If it is desired for the definition type selector to create a default parent namespace this should be set to true.</value>
      public override bool CreateDefaultParentNamespace
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Adds any parseable child components to this model.
      /// </summary>
      /// <param name="component">The child component.</param>
      protected override void AddParsedComponent(Element component)
      {
         // Only a LoggingConfigurationModel is captured here. Assigning through the property
         // registers it as a component and removes any earlier one, so the last such child parsed
         // wins.
         LoggingConfigurationModel loggingConfigModel = component as LoggingConfigurationModel;
         if (loggingConfigModel != null)
         {
            LoggingConfigurationModel = loggingConfigModel;
         }
         else
         {
            base.AddParsedComponent(component);
         }
      }

      /// <summary>
      /// Registers batch rules to perform batch updates for elements that use this model as their VSD.
      /// </summary>
      /// <param name="rules">Collection of batch rules.</param>
      protected override void CreateBatchRules(ICollection<ModelBatchRule> rules)
      {
         rules.Add(new CoreBatchRule());
         rules.Add(new VerticalGrowNodeBoundsRule());
         rules.Add(new UIModelContextBatchRule());
      }

      /// <summary>
      /// Gets or sets the compositional host that will export models for use.
      /// </summary>
      /// <value>The host from which to query for extended models.</value>
      [Import]
      public override NationalInstruments.Composition.ICompositionHost Host { get; set; }
      #endregion

      /// <summary>
      /// The string representation of this model, which is its name.
      /// </summary>
      /// <returns>
      /// A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
      /// </returns>
      public override string ToString()
      {
         return Name.ToString();
      }

      #region Helper Functions
      private void PlatformInitializeNew()
      {
         InitializeLoggingConfiguration();
      }

      /// <summary>
      /// Initializes the logging configuration.
      /// </summary>
      public void InitializeLoggingConfiguration()
      {
         // Safe to call repeatedly: an existing configuration is kept. A new one is created only
         // when none is set and a host is available.
         LoggingConfigurationModel loggingConfig = LoggingConfigurationModel;

         if (loggingConfig == null && Host != null)
         {
            loggingConfig = (LoggingConfigurationModel)LoggingConfigurationModel.CreateLoggingConfigurationModel(
               new ElementCreateInfo(Host));
            LoggingConfigurationModel = loggingConfig;
         }
      }
      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the logging configuration.
      /// </summary>
      /// <value>The logging configuration.</value>
      public LoggingConfigurationModel LoggingConfigurationModel
      {
         get
         { return _loggingConfiguration;

         }
         set
         {
            // Keeps the field and the component collection in step. The old configuration is
            // removed before the new one is added, and assigning the current instance again does
            // nothing.
            if (_loggingConfiguration != value)
            {
               if (_loggingConfiguration != null)
               {
                  RemoveComponent(_loggingConfiguration);
               }
               _loggingConfiguration = value;
               if (_loggingConfiguration != null)
               {
                  AddComponent(_loggingConfiguration);
               }
            }
         }
      }
      #endregion
   }
}

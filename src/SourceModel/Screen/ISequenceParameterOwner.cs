using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// An interface for defining members of a model that contains parameterizable sequences.
    /// </summary>
    public interface ISequenceParameterOwnerModel
    {
        /// <summary>
        /// Gets the Uri of the sequence file this model interacts with.
        /// </summary>
        string SequencePath { get; }

        /// <summary>
        /// Attempts to synchronize the sequence parameters with the values located in the sequence file.
        /// </summary>
        /// <param name="update">If true, previous parameters are replaced with new values.</param>
        /// <returns>True if any changes are made.</returns>
        bool CheckParameters(bool update);

        /// <summary>
        /// Adds a range of UI model components to the model.
        /// </summary>
        /// <param name="componentsToAdd">The range of components to add.</param>
        void ComponentsAddRange(IEnumerable<UIModel> componentsToAdd);

        /// <summary>
        /// Removes any components where the remove delegate returns true.
        /// </summary>
        /// <param name="removeDelegate">The delegate used to determine what is removed.</param>
        void RemoveComponentsWhere(Func<object, bool> removeDelegate);
    }
}

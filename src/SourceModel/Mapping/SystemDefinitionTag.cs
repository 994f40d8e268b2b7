namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// System Definition Tag, which indicates this revision is stored as a system definition.
    /// </summary>
    public class SystemDefinitionTag : NationalInstruments.SourceModel.ITag
    {
        public bool DoNotApplyChangesToSystemDefinition { get; set; }

        /// <summary>
        /// Always false, so this tag is kept out of undo and redo.
        /// </summary>
        public bool ParticipatesInUndoRedo { get { return false; } }

        /// <summary>
        /// Fixed name, the same for every instance.
        /// </summary>
        public string TagName { get { return "SystemDefinitionTag"; } }
    }
}

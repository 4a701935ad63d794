namespace lansavik.WorkshopAssistant.Database
{
    /// <summary>
    /// An interface for handling table save capability.
    /// </summary>
    public interface ITableSave
    {
        /// <summary>
        /// Propagate a save command for the entire history.
        /// </summary>
        void SaveInternal();

        /// <summary>
        /// Remove all records.
        /// </summary>
        void RemoveAllInternal();

    }
}

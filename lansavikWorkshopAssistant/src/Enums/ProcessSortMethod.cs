namespace lansavik.WorkshopAssistant.Enums
{
    /// <summary>
    /// An enum for how to sort processes.
    /// </summary>
    public enum ProcessSortMethod
    {
        /// <summary>
        /// Sort by process description.
        /// </summary>
        ByName,

        /// <summary>
        /// Sort by proccess code.
        /// </summary>
        ByCode,

        /// <summary>
        /// Sort by process code and then strumis number.
        /// </summary>
        ByStrumis
    }
}

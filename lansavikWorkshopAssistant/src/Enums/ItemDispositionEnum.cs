namespace lansavik.WorkshopAssistant.Enums
{
    /// <summary>
    /// An enum which is used to indicate the resolution disposition of an item.
    /// </summary>
    public enum ItemDispositionEnum
    {
        /// <summary>
        /// The item has not been resolved yet.
        /// </summary>
        Unresolved,

        /// <summary>
        /// The item has been resolved.
        /// </summary>
        Resolved,

        /// <summary>
        /// There was an error in the resolution process.
        /// </summary>
        Errored
    }


}

namespace lansavik.WorkshopAssistant.Converters
{
    /// <summary>
    /// Values of Settings.JobAssistant_ColumnDisplayMode, which is stored as an int.
    /// </summary>
    public static class ColumnDisplayModeEnum
    {
        public const int MEMBER = 0;
        public const int ASSEMBLY = 1;
        public const int PHASE = 2;
    }
}

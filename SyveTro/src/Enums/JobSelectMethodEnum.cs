namespace SyveTro.Enums
{
	/// <summary>
	/// Values are fixed explicitly so the stored numbers stay stable.
	/// </summary>
	public enum JobSelectMethodEnum
	{
		/// <summary>
		/// Jobs pulled from their source table directly.
		/// </summary>
		Original = 0,

		/// <summary>
		/// Jobs pulled from their derived source table using the customisation to ensure based on the settings from the user.
		/// </summary>
		Filtered = 1
	}
}

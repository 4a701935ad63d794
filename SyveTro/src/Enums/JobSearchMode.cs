namespace SyveTro.Enums
{
	/// <summary>
	/// Defines how the jobs would be interrogated based on the parameters.
	/// </summary>
	public enum JobSearchMode
	{
		/// <summary>
		/// Jobs are matched on every parameter, so if any job parameters are not specified, they are omitted from the filter.
		/// </summary>
		MatchAll,

		/// <summary>
		/// Jobs are matched if any of the parameters match.
		/// </summary>
		MatchAny
	}
}

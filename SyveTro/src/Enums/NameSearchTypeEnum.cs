/*
 * Name matching modes; PartialMatch is zero and so the default.
 */
namespace SyveTro.Enums
{
	public enum NameSearchTypeEnum
	{
		PartialMatch = 0,
		FullMatch = 1
	}
}

/*
 * Picks a contract's name or its description as text source.
 */
namespace SyveTro.Enums
{
	public enum ContractTextSourceEnum
	{
		Name,
		Description
	}
}

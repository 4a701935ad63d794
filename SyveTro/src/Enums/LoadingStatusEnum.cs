/*
 * Loading states; Open is zero, so a new Loading starts Open.
 */
namespace SyveTro.Enums
{
	public enum LoadingStatusEnum
	{
		Open = 0,
		Complete = 1,
		Deleted = 2
	}
}

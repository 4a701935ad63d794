/*
 * Error codes for API exceptions; Unknown is zero, the default value.
 */
namespace SyveTro
{
	public enum ApiExceptionErrorCode
	{
		Unknown = 0,
		AuthenticationRequired = 1,
		RecordNotFound = 2
	}
}

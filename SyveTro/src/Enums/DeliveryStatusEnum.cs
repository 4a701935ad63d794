/*
 * Delivery stages numbered from 1; an unset field holds 0, which no member names.
 */
namespace SyveTro.Enums
{
	public enum DeliveryStatusEnum
	{
		Preparation = 1,
		ReadyToShip = 2,
		Complete = 3
	}
}

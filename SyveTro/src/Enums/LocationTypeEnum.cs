/*
 * Location kinds coded 1 to 6, with Other set apart at 9999.
 */
namespace SyveTro.Enums
{
	public enum LocationTypeEnum
	{
		Storage = 1,
		Workshop = 2,
		Subcontractor = 3,
		ErectionSite = 4,
		ContractOffSite = 5,
		Port = 6,
		Other = 9999
	}
}

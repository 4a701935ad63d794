namespace SyveTro.Enums
{
	/// <summary>
	/// Enumeration that dictates how items should be used within the project.
	/// </summary>
	public enum ItemUsageEnum
	{
		/// <summary>
		/// Should prompt the user to select the quantity of only items allow more than one because the start and/or end items (WasteStart/WasteEnd per contract) are assigned.
		/// </summary>
		PromptForQuantityIfMultiple = 0,

		/// <summary>
		/// Should prompt the user to select the quantity every time.
		/// </summary>
		PromptForQuantityAlways = 1,

		/// <summary>
		/// Should display the labels on the screen in a grid view with no selection or add function.
		/// </summary>
		DisplayItems = 2,

		/// <summary>
		/// Should display the items in a grid view will all of the items selected and a function to add them to the loading.
		/// </summary>
		AddItems = 3
	}
}

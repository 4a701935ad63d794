/*
 * Builds list cells from one of several item templates, picked by a global setting. DataTemplates
 * holds the candidate templates. Settings.JobAssistant_ColumnDisplayMode is read as an index into
 * that list each time a cell is created, and an index outside the list falls back to the stock
 * ListView cell.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
	public class JobListView : ListView
	{
		//---------------------------------------------------------------------
		// Bindable properties

		public static readonly BindableProperty DataTemplatesProperty = BindableProperty.Create(
			"DataTemplates",				//	propertyName
			typeof(List<DataTemplate>),						// returnType
			typeof(JobListView),			//	declaringType
			defaultValue: null,				//	defaultValue
			BindingMode.OneWay,				//	defaultBindingMode
			null,							//	validateValue
			null,							//	propertyChanged
			null,							//	propertyChanging
			null,							//	coerceValue
			DataTemplatesCreateDefault);	//	defaultValueCreator

		/// <summary>
		/// Runs once per bindable instance, so each view starts with its own empty list instead of
		/// sharing one default list.
		/// </summary>
		private static object DataTemplatesCreateDefault(BindableObject bindable)
		{
			return new List<DataTemplate>();
		}
		
		public List<DataTemplate> DataTemplates
		{
			get { return (List<DataTemplate>)GetValue(DataTemplatesProperty); }
			set { SetValue(DataTemplatesProperty, value); }
		}

		//=====================================================================

		protected override Cell CreateDefault(object item)
		{
			Cell result;
			DataTemplate dataTemplate;

			// The template is chosen by the setting alone, not by the item, so all cells created
			// under one setting value share a template. A negative index, one at or past Count, or
			// any index while the list is empty uses the base cell.
			if ((Settings.JobAssistant_ColumnDisplayMode >= 0) &&
				(Settings.JobAssistant_ColumnDisplayMode < this.DataTemplates.Count))
			{
				dataTemplate = this.DataTemplates[Settings.JobAssistant_ColumnDisplayMode];

				object content = dataTemplate.CreateContent();
				View view = content as View;
				result = content as Cell;
				// A View template is wrapped in a ViewCell, a Cell template is returned as it is,
				// and any other content type throws.
				if (view == null && result == null)
				{
					throw new InvalidOperationException("DataTemplate must be either a Cell or a View");
				}
				else if (view != null)
				{
					result = new ViewCell
					{
						View = view
					};
				}
			}
			else
			{
				result = base.CreateDefault(item);
			}
			return result;
		}
	}
}

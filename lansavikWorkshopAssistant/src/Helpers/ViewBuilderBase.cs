/*
 * Builds list headers and row templates from a model type and a list of field names. Field.Load
 * reflects over the type's public properties and keeps those that have a display name and aren't
 * marked non-browsable. It orders them as the names are given and lays them out at most three per
 * row. BuildGrid makes one star column per field column, an auto row per field row and a thin
 * footer row for a separator. Headers show each field's display name; row labels bind to the
 * field's property, through its converter when one is declared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Xamarin.Forms;
using lansavik.WorkshopAssistant.Converters;

namespace lansavik.WorkshopAssistant.Helpers
{
    public abstract class ViewBuilderBase
    {
        public static Grid BuildListViewHeader<T>(string[] astrFields) where T : class
        {
            // Build a grid like:
            //   | Column 1 | Column 2 | Column 3 |
            //   | Column 4 | Column 5 | Column 6 |
            // Should be able to be dynamically populated based on user settings.
            //
            Grid gdHeader = null;
            // The array is indexed [column, row]: GetLength(0) is the column count and
            // GetLength(1) the row count.
            Field[,] afGrid = Field.Load<T>(astrFields);

            gdHeader = ViewBuilderBase.BuildGrid(afGrid.GetLength(0), afGrid.GetLength(1), blnHeaderRow: false, blnFooterRow: true, blnIsVisible: true);

            for (int i = 0; i < afGrid.GetLength(1); ++i)
            {
                for (int j = 0; j < afGrid.GetLength(0); ++j)
                {
                    if (afGrid[j, i] != null)
                    {
                        // Grid.Children.Add takes the column, then the row, matching the array;
                        // empty cells in a short last row stay blank.
                        gdHeader.Children.Add(ViewBuilderBase.BuildHeaderLabel(afGrid[j, i]), j, i);
                    }
                }
            }

            var bvSeparator = new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand };

            if (Application.Current.Resources.TryGetValue("ListSeparatorStyle", out object objStyle))
            {
                bvSeparator.Style = (Style)objStyle;
            }

            // Spans every column, in the footer row just below the field rows (top = row count,
            // bottom = row count + 1).
            gdHeader.Children.Add(bvSeparator, 0, afGrid.GetLength(0), afGrid.GetLength(1), afGrid.GetLength(1) + 1);

            return gdHeader;
        }

        public static DataTemplate BuildListViewBody<T>(string[] astrFields, string strPrefix = null) where T : class
        {
            // Build a grid like:
            //   | Column 1 | Column 2 | Column 3 |
            //   | Column 4 | Column 5 | Column 6 |
            // Should be able to be dynamically populated based on user settings.
            //
            Func<object> funcDataTemplateHandler = () =>
            {
                // The template runs this factory for each cell the list creates, so the fields are
                // read by reflection again and new controls are built every time.
                Grid gdItem = null;
                BooleanValueConverter<Style> vcSelected;
                Field[,] afGrid = Field.Load<T>(astrFields);

                gdItem = ViewBuilderBase.BuildGrid(afGrid.GetLength(0), afGrid.GetLength(1), blnHeaderRow: false, blnFooterRow: true, blnIsVisible: true);

                // A missing style resource leaves the out value null, so that state falls back to
                // no style.
                Application.Current.Resources.TryGetValue("JA_ListJobSelected", out object objSelected);
                Application.Current.Resources.TryGetValue("JA_ListJobNormal", out object objNormal);

                vcSelected = new BooleanValueConverter<Style>() { TrueValue = (Style)objSelected, FalseValue = (Style)objNormal };

                // The row style follows the bound item's Selected property, switching between the
                // two styles as it changes.
                gdItem.SetBinding(VisualElement.StyleProperty, new Binding("Selected", BindingMode.Default, converter: vcSelected));

                for (int i = 0; i < afGrid.GetLength(1); ++i)
                {
                    for (int j = 0; j < afGrid.GetLength(0); ++j)
                    {
                        if (afGrid[j, i] != null)
                        {
                            // The prefix is joined directly to the property name, so a nested path
                            // must include its own trailing dot; every row label uses the same
                            // style resource.
                            gdItem.Children.Add(ViewBuilderBase.BuildBoundLabel(strPrefix ?? String.Empty, afGrid[j, i], "D_DeliveryStatusItemResolved"), j, i);
                        }
                    }
                }

                var bvSeparator = new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand };

                if (Application.Current.Resources.TryGetValue("ListSeparatorStyle", out object objStyle))
                {
                    bvSeparator.Style = (Style)objStyle;
                }

                gdItem.Children.Add(bvSeparator, 0, afGrid.GetLength(0), afGrid.GetLength(1), afGrid.GetLength(1) + 1);

                return new ViewCell
                {
                    View = gdItem,
                };
            };

            return new DataTemplate(funcDataTemplateHandler);
        }

        /// <summary>
        /// Describes one displayable property: its name for binding, its display name for headers
        /// and an optional converter shared across labels.
        /// </summary>
        protected class Field
        {
            public string FieldName { get; }
            public string DisplayName { get; }
            public IValueConverter ValueConverter { get; }

            private Field(string strFieldName, string strDisplayName, IValueConverter vcValueConverter)
            {
                this.FieldName = strFieldName;
                this.DisplayName = strDisplayName;
                this.ValueConverter = vcValueConverter;
            }

            public static Field[,] Load<T>(string[] astrFields) where T : class
            {
                Dictionary<String, Field> dicFields = new Dictionary<String, Field>();
                List<Field> lstFields = new List<Field>();

                // A property qualifies only if it has a DisplayName attribute and isn't
                // Browsable(false); a FieldTranslator attribute supplies its converter type.
                foreach (var fiField in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var attrBrowsable = fiField.GetCustomAttribute<BrowsableAttribute>();
                    var attrDisplayName = fiField.GetCustomAttribute<DisplayNameAttribute>();
                    var attrTranslator = fiField.GetCustomAttribute<FieldTranslatorAttribute>();

                    if (attrBrowsable != null && attrBrowsable.Browsable == false)
                    {
                        continue;
                    }

                    if (attrDisplayName == null)
                    {
                        continue;
                    }

                    IValueConverter vcValueConverter = null;

                    if (attrTranslator != null && attrTranslator.TranslatorType != null)
                    {
                        vcValueConverter = GetValueConverter(attrTranslator.TranslatorType);
                    }

                    // Keys are lower-cased so requested names match regardless of case; two
                    // properties whose names differ only in case make Add throw.
                    dicFields.Add(fiField.Name.ToLower(), new Field(fiField.Name, attrDisplayName.DisplayName, vcValueConverter));
                }

                // Output order follows astrFields; unknown names are skipped, and a name listed
                // twice places its field twice.
                foreach (var strField in astrFields)
                {
                    if (dicFields.ContainsKey(strField.ToLower()))
                    {
                        lstFields.Add(dicFields[strField.ToLower()]);
                    }
                }

                (int intColumns, int intRows) = LayoutGrid(lstFields.Count);

                // Filled row by row. Example: five fields give three columns and two rows; fields
                // 0 to 2 fill row 0, fields 3 and 4 take columns 0 and 1 of row 1, and [2, 1]
                // stays null.
                var afGrid = new Field[intColumns, intRows];
                int i = 0;

                for (int intRow = 0; intRow < intRows; ++intRow)
                {
                    for (int intColumn = 0; intColumn < intColumns; ++intColumn)
                    {
                        if (i < lstFields.Count)
                        {
                            afGrid[intColumn, intRow] = lstFields[i++];
                        }
                    }
                }

                return afGrid;
            }

            private static (int intColumns, int intRows) LayoutGrid(int intNumFields)
            {
                int intColumns;
                int intRows;

                // With fewer than three fields, each field gets its own column; more fields wrap
                // onto further rows of three. Zero fields give a 0 by 0 layout and skip the
                // division.
                if (intNumFields < 3)
                {
                    intColumns = intNumFields;
                }
                else
                {
                    intColumns = 3;
                }

                if (intColumns > 0)
                {
                    // Ceiling division: seven fields over three columns give three rows.
                    intRows = (int)Math.Ceiling(intNumFields / (double)intColumns);
                }
                else
                {
                    intRows = 0;
                }

                return (intColumns: intColumns, intRows: intRows);
            }

            /// <summary>
            /// One converter instance per type serves every label that uses that type, so any state
            /// a converter keeps is shared across all those bindings.
            /// </summary>
            private readonly static Dictionary<Type, IValueConverter> ms_dicValueConverters = new Dictionary<Type, IValueConverter>();

            private static IValueConverter GetValueConverter(Type tValueConverterType)
            {
                IValueConverter vcConverter;

                // The lock makes the check and the insert one step, so concurrent builds create at
                // most one instance per type.
                lock (ms_dicValueConverters)
                {
                    if (ms_dicValueConverters.ContainsKey(tValueConverterType))
                    {
                        vcConverter = ms_dicValueConverters[tValueConverterType];
                    }
                    else
                    {
                        // Throws unless the type has a public parameterless constructor and
                        // implements IValueConverter.
                        vcConverter = (IValueConverter)Activator.CreateInstance(tValueConverterType);
                        ms_dicValueConverters.Add(tValueConverterType, vcConverter);
                    }
                }

                return vcConverter;
            }
        }

        #region Protected Helpers
        protected static Label BuildBoundLabel(string strField, string strStyleResource)
        {
            // Tail truncation keeps long values to one line within the evenly split star column.
            Label lblText = new Label() { LineBreakMode = LineBreakMode.TailTruncation };

            lblText.SetBinding(Label.TextProperty, new Binding(strField));

            // A style name that isn't in the application resources leaves the label's default
            // style.
            if (Application.Current.Resources.TryGetValue(strStyleResource, out object objStyle))
            {
                lblText.Style = (Style)objStyle;
            }

            return lblText;
        }

        protected static Label BuildBoundLabel(Field fField, string strStyleResource)
        {
            Label lblText = new Label() { LineBreakMode = LineBreakMode.TailTruncation };

            // A null converter passes the bound value through unchanged.
            lblText.SetBinding(Label.TextProperty, new Binding(fField.FieldName) { Converter = fField.ValueConverter });

            if (Application.Current.Resources.TryGetValue(strStyleResource, out object objStyle))
            {
                lblText.Style = (Style)objStyle;
            }

            return lblText;
        }

        protected static Label BuildBoundLabel(string strPrefix, Field fField, string strStyleResource)
        {
            Label lblText = new Label() { LineBreakMode = LineBreakMode.TailTruncation };

            lblText.SetBinding(Label.TextProperty, new Binding(strPrefix + fField.FieldName) { Converter = fField.ValueConverter });

            if (Application.Current.Resources.TryGetValue(strStyleResource, out object objStyle))
            {
                lblText.Style = (Style)objStyle;
            }

            return lblText;
        }

        protected static Label BuildStaticLabel(string strText, string strStyleResource)
        {
            Label lblText = new Label() { Text = strText, LineBreakMode = LineBreakMode.TailTruncation };

            // Unlike the bound labels, this one accepts a null style name and simply skips
            // styling.
            if (strStyleResource != null && Application.Current.Resources.TryGetValue(strStyleResource, out object objStyle))
            {
                lblText.Style = (Style)objStyle;
            }

            return lblText;
        }

        protected static Label BuildHeaderLabel(Field fField)
        {
            // Header labels show the display name without truncation, so long names wrap instead.
            Label lblText = new Label() { Text = fField.DisplayName };

            if (Application.Current.Resources.TryGetValue("D_ListViewHeaderLabel", out object objStyle))
            {
                lblText.Style = (Style)objStyle;
            }

            return lblText;
        }

        protected static Grid BuildGrid(int intColumns, int intRows, bool blnHeaderRow, bool blnFooterRow, bool blnIsVisible)
        {
            var gdGrid = new Grid()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                IsVisible = blnIsVisible,
            };

            for (int i = 0; i < intColumns; ++i)
            {
                // Equal star widths share the width evenly among the field columns.
                gdGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            if (blnHeaderRow)
            {
                // Header and footer rows are one unit tall, enough for a separator line; a header
                // row comes before the data rows and shifts their row indices by one.
                gdGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });
            }

            for (int i = 0; i < intRows; ++i)
            {
                gdGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            }

            if (blnFooterRow)
            {
                gdGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });
            }

            return gdGrid;
        }
        #endregion Protected Helpers
    }
}

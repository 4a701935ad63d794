/*
 * Builds the delivery header form in code, binding its inputs and three command buttons to a new
 * view model, with most fields shown only while DestLocationTypeSelected is true.
 */
namespace lansavik.WorkshopAssistant.Views.Delivery {
    using global::Xamarin.Forms;
    using global::lansavik.WorkshopAssistant.Controls;
    using global::lansavik.WorkshopAssistant.Converters;
    using global::lansavik.WorkshopAssistant.ViewModels.Delivery;
    
    
    public partial class DeliveryCreateEditHeaderView : BaseView {
        
        /// <summary>
        /// The D_PropertyLabel, D_PropertyValue and D_ActionButtons styles are looked up in
        /// Application.Current.Resources, so those keys must exist before this runs.
        /// </summary>
        private void InitializeComponent() {
            DeliveryCreateEditHeaderViewModel vm = new DeliveryCreateEditHeaderViewModel();

            this.SetBinding(BaseView.ViewTitleProperty, new Binding("ViewTitle"));
            this.BindingContext = vm;
            this.Resources.Add("Invert", new BooleanInvertConverter());

            StackLayout formLayout = new StackLayout {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Style FindStyle(string key) {
                return (Style)Application.Current.Resources[key];
            }

            Label AddLabel(string text, string visiblePath) {
                Label label = new Label { Text = text };
                if (visiblePath != null) {
                    label.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                }
                label.Style = FindStyle("D_PropertyLabel");
                formLayout.Children.Add(label);
                return label;
            }

            Picker AddPicker(string selectedPath, string itemsPath, string visiblePath) {
                Picker picker = new Picker();
                picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath, BindingMode.TwoWay));
                picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsPath));
                picker.ItemDisplayBinding = new Binding("Name");
                if (visiblePath != null) {
                    picker.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                }
                picker.Style = FindStyle("D_PropertyValue");
                formLayout.Children.Add(picker);
                return picker;
            }

            // Delivery type
            AddLabel("Delivery Type: *", null);
            Picker locationTypePicker = AddPicker("DestLocationType", "LocationTypes", null);
            locationTypePicker.SetBinding(VisualElement.IsEnabledProperty, "IsNew");

            // Name
            AddLabel("Name: *", null);
            Entry nameEntry = new Entry();
            nameEntry.SetBinding(Entry.TextProperty, "Name");
            nameEntry.SetBinding(VisualElement.IsEnabledProperty, "NameEditable");
            nameEntry.Style = FindStyle("D_PropertyValue");
            formLayout.Children.Add(nameEntry);

            // Description
            AddLabel("Description:", null);
            Entry descriptionEntry = new Entry();
            descriptionEntry.SetBinding(Entry.TextProperty, "Description");
            descriptionEntry.Style = FindStyle("D_PropertyValue");
            formLayout.Children.Add(descriptionEntry);

            // Delivery date
            AddLabel("Delivery Date:", null);
            DatePicker deliveryDatePicker = new DatePicker();
            deliveryDatePicker.SetBinding(DatePicker.DateProperty, "DeliveryDate");
            deliveryDatePicker.Style = FindStyle("D_PropertyValue");
            formLayout.Children.Add(deliveryDatePicker);

            formLayout.Children.Add(new Label());

            // Facilities and location
            AddLabel("From Facility: *", "DestLocationTypeSelected");
            AddPicker("SourceFacility", "Facilities", "DestLocationTypeSelected");

            AddLabel("To Facility: *", "CanSelectDestFacility");
            AddPicker("DestFacility", "Facilities", "CanSelectDestFacility");

            AddLabel("To Location: *", "DestLocationTypeSelected");
            AddPicker("DestLocation", "ItemLocations", "DestLocationTypeSelected");

            // Address
            AddLabel("Address:", "CanSelectAddress");
            AddPicker("SelectedAddress", "Addresses", "CanSelectAddress");

            AddressView addressView = new AddressView();
            addressView.SetBinding(AddressView.AddressProperty, "SelectedAddress");
            formLayout.Children.Add(addressView);

            formLayout.Children.Add(new Label());

            // Transport details
            AddLabel("Employee:", "DestLocationTypeSelected");
            AddPicker("SelectedEmployee", "Employees", "DestLocationTypeSelected");

            AddLabel("Process: *", "DestLocationTypeSelected");
            AddPicker("SelectedProcess", "Processes", "DestLocationTypeSelected");

            AddLabel("Trailer:", "DestLocationTypeSelected");
            AddPicker("SelectedTrailer", "Trailers", "DestLocationTypeSelected");

            AddLabel("Shipping Agent:", "DestLocationTypeSelected");
            AddPicker("SelectedShippingAgent", "ShippingAgents", "DestLocationTypeSelected");

            // Timbers
            AddLabel("Timbers: *", "DestLocationTypeSelected");
            Entry timbersEntry = new Entry();
            timbersEntry.SetBinding(Entry.TextProperty, "Timbers");
            timbersEntry.SetBinding(VisualElement.IsVisibleProperty, "DestLocationTypeSelected");
            timbersEntry.Keyboard = Keyboard.Numeric;
            timbersEntry.Style = FindStyle("D_PropertyValue");
            formLayout.Children.Add(timbersEntry);

            // Notes
            AddLabel("Notes:", "DestLocationTypeSelected");
            Editor notesEditor = new Editor();
            notesEditor.SetBinding(Editor.TextProperty, "Notes");
            notesEditor.HeightRequest = 150d;
            notesEditor.SetBinding(VisualElement.IsVisibleProperty, "DestLocationTypeSelected");
            notesEditor.Style = FindStyle("D_PropertyValue");
            formLayout.Children.Add(notesEditor);

            ScrollView scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = formLayout
            };

            // Action buttons
            Grid buttonGrid = new Grid {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            void AddButton(string text, string commandPath, int column) {
                Button button = new Button {
                    Text = text,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                button.SetBinding(Button.CommandProperty, commandPath);
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, column);
                button.Style = FindStyle("D_ActionButtons");
                buttonGrid.Children.Add(button);
            }

            AddButton("< Cancel", "CancelCommand", 0);
            AddButton("Save & Return", "SaveCommand", 1);
            AddButton("Edit Items >", "NextCommand", 2);

            StackLayout rootLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.Children.Add(scrollView);
            rootLayout.Children.Add(buttonGrid);

            this.SetValue(ContentPage.ContentProperty, rootLayout);
        }
    }
}

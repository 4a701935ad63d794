/*
 * A reusable view that shows an icon, a caption label and a value label, with its tap gestures
 * wired to one shared command. Each bindable property has a static change callback that casts the
 * sender to the panel and hands the new value to an instance method. That method writes the value
 * onto a named child declared in the XAML markup. The command and its parameter are copied onto
 * five tap gesture recognizers, so a tap on any of them runs the same command with the same
 * argument.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lansavik.WorkshopAssistant.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeStatPanel : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// Defaults to null and binds two-way unless a binding says otherwise. Because the default
        /// is null, assigning null to a fresh panel is not a change, so the callback does not run
        /// and the image keeps what the markup gave it.
        /// </summary>
        public static Xamarin.Forms.BindableProperty IconSourceProperty =
            Xamarin.Forms.BindableProperty.Create(
                nameof(IconSource),
                typeof(Xamarin.Forms.ImageSource),
                typeof(EmployeeStatPanel),
                null,
                Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: OnIconSourceChanged);

        public static Xamarin.Forms.BindableProperty TextProperty =
            Xamarin.Forms.BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(EmployeeStatPanel),
                null,
                Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: OnTextChanged);

        public static Xamarin.Forms.BindableProperty ValueProperty =
            Xamarin.Forms.BindableProperty.Create(
                nameof(Value),
                typeof(string),
                typeof(EmployeeStatPanel),
                null,
                Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: OnValueChanged);

        /// <summary>
        /// Typed as the concrete Xamarin.Forms.Command class rather than ICommand, so the bound
        /// value must be that class or a subclass.
        /// </summary>
        public static Xamarin.Forms.BindableProperty CommandProperty =
            Xamarin.Forms.BindableProperty.Create(
                nameof(Command),
                typeof(Xamarin.Forms.Command),
                typeof(EmployeeStatPanel),
                null,
                Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: OnCommandChanged);

        public static Xamarin.Forms.BindableProperty CommandParameterProperty =
            Xamarin.Forms.BindableProperty.Create(
                nameof(CommandParameter),
                typeof(object),
                typeof(EmployeeStatPanel),
                null,
                Xamarin.Forms.BindingMode.TwoWay,
                propertyChanged: OnCommandParameterChanged);
        #endregion

        #region Binding Handlers
        static void OnIconSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The as cast yields null if the callback ever receives another kind of object; the
            // null check then skips the update instead of throwing.
            EmployeeStatPanel cView = bindable as EmployeeStatPanel;

            if (cView != null)
            { cView.SetIconSource((oldValue as Xamarin.Forms.ImageSource), (newValue as Xamarin.Forms.ImageSource)); }
        }
        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EmployeeStatPanel cView = bindable as EmployeeStatPanel;

            if (cView != null)
            { cView.SetText((oldValue as string), (newValue as string)); }
        }
        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EmployeeStatPanel cView = bindable as EmployeeStatPanel;

            if (cView != null)
            { cView.SetValue((oldValue as string), (newValue as string)); }
        }
        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EmployeeStatPanel cView = bindable as EmployeeStatPanel;

            // Only the new command is forwarded; the previous one is simply replaced on every
            // recognizer.
            if (cView != null)
            { cView.SetCommand((newValue as Xamarin.Forms.Command)); }
        }
        static void OnCommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EmployeeStatPanel cView = bindable as EmployeeStatPanel;

            if (cView != null)
            { cView.SetCommandParameter(newValue); }
        }
        #endregion

        #region Common Properties
        public Xamarin.Forms.ImageSource IconSource
        {
            get { return (Xamarin.Forms.ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public Xamarin.Forms.Command Command
        {
            get { return (Xamarin.Forms.Command)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        #endregion

        #region Life Cycle
        /// <summary>
        /// InitializeComponent builds the named children (iImage, lblText, lblValue, tgrTap1 to
        /// tgrTap5). The Set methods dereference these children, so property changes are only safe
        /// once this has run.
        /// </summary>
        public EmployeeStatPanel()
        {
            InitializeComponent();
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// The old source is accepted but not used; a null new source clears the image.
        /// </summary>
        void SetIconSource(Xamarin.Forms.ImageSource isOldSource, Xamarin.Forms.ImageSource isSource)
        {
            this.iImage.Source = isSource;
        }
        void SetText(string strOldValue, string strValue)
        {
            this.lblText.Text = strValue;
        }
        /// <summary>
        /// This overload shares its name with BindableObject.SetValue. The Value setter passes a
        /// BindableProperty first, which has no conversion to string, so it resolves to the
        /// inherited method rather than this one.
        /// </summary>
        void SetValue(string strOldValue, string strValue)
        {
            this.lblValue.Text = strValue;
        }
        /// <summary>
        /// Passing null detaches the command from all five recognizers at once.
        /// </summary>
        void SetCommand(Command cCommand)
        {
            this.tgrTap1.Command = cCommand;
            this.tgrTap2.Command = cCommand;
            this.tgrTap3.Command = cCommand;
            this.tgrTap4.Command = cCommand;
            this.tgrTap5.Command = cCommand;
        }
        /// <summary>
        /// Stored separately from the command, so the parameter and the command can be bound in
        /// either order and still reach each recognizer.
        /// </summary>
        void SetCommandParameter(object objParameter)
        {
            this.tgrTap1.CommandParameter = objParameter;
            this.tgrTap2.CommandParameter = objParameter;
            this.tgrTap3.CommandParameter = objParameter;
            this.tgrTap4.CommandParameter = objParameter;
            this.tgrTap5.CommandParameter = objParameter;
        }
        #endregion
    }
}

/*
 * A reusable Xamarin.Forms view that exposes a command, a label text, an instruction text, an
 * IsAfter flag and an icon image as bindable properties for its XAML markup. Each property stores
 * its value through GetValue and SetValue, so it can be set by a data binding or by the
 * parameterized constructor. That constructor assigns all five values before calling
 * InitializeComponent, so the values are already in place when the markup loads.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    public partial class CameraBoxView : ContentView
    {
        /// <summary>
        /// Defaults to null, so the view starts with no command until one is bound or passed in;
        /// OneWay means changes flow from the source into the view only.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(nameof(ClickCommand), typeof(Command), typeof(CameraBoxView), null, BindingMode.OneWay);
        public Command ClickCommand
        {
            get { return (Command)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }
        /// <summary>
        /// Defaults to an empty string rather than null, so a text binding starts with no text.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(CameraBoxView), "", BindingMode.OneWay);
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public static readonly BindableProperty InstructionTextProperty = BindableProperty.Create(nameof(InstructionText), typeof(string), typeof(CameraBoxView), "", BindingMode.OneWay);
        public string InstructionText
        {
            get { return (string)GetValue(InstructionTextProperty); }
            set { SetValue(InstructionTextProperty, value); }
        }

        /// <summary>
        /// Defaults to false when neither a binding nor the constructor supplies a value.
        /// </summary>
        public static readonly BindableProperty IsAfterProperty = BindableProperty.Create(nameof(IsAfter), typeof(bool), typeof(CameraBoxView), false, BindingMode.OneWay);

        public bool IsAfter
        {
            get { return (bool)GetValue(IsAfterProperty); }
            set { SetValue(IsAfterProperty, value); }
        }

        public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(nameof(IconSource), typeof(ImageSource), typeof(CameraBoxView), null, BindingMode.OneWay);

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public CameraBoxView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// iconSource and isAfter are optional and fall back to null and false, which match the
        /// property defaults.
        /// </summary>
        public CameraBoxView(Command clickCommand, string cameraBoxLabelText, string instruction, ImageSource iconSource = null, bool isAfter = false)
        {
            ClickCommand = clickCommand;
            LabelText = cameraBoxLabelText;
            InstructionText = instruction;
            IsAfter = isAfter;
            IconSource = iconSource;

            // Runs after the assignments, so the markup is built with the caller's values already
            // set.
            InitializeComponent();
        }
    }
}

/*
 * Collects the settings for a batch of user channels: a base name, description, units, default
 * value and channel count. Each setting is a WPF dependency property, so the XAML markup can bind
 * to it and a caller can preset it before showing the window. The constructor loads the markup,
 * limits the count control and makes the default button accept the dialog. The caller then reads
 * the properties once the dialog has returned true.
 */
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.Controls;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.Design
{
    internal partial class CreateUserChannelsDialog : BaseWindow
    {
        /// <summary>
        /// Starts as "User Channel" until a caller or binding sets another name.
        /// </summary>
        public static readonly DependencyProperty BaseNameProperty =
          DependencyProperty.Register("BaseName", typeof(string), typeof(CreateUserChannelsDialog), new PropertyMetadata("User Channel"));

        public static readonly DependencyProperty DescriptionProperty =
          DependencyProperty.Register("Description", typeof(string), typeof(CreateUserChannelsDialog), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UnitsProperty =
          DependencyProperty.Register("Units", typeof(string), typeof(CreateUserChannelsDialog), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to 0.0, and Description and Units above default to empty strings rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty =
          DependencyProperty.Register("DefaultValue", typeof(double), typeof(CreateUserChannelsDialog), new PropertyMetadata(0.0));

        /// <summary>
        /// Stored as a double and starts at 1.0; only the control limits its range.
        /// </summary>
        public static readonly DependencyProperty NumberOfChannelsProperty =
          DependencyProperty.Register("NumberOfChannels", typeof(double), typeof(CreateUserChannelsDialog), new PropertyMetadata(1.0));

        public CreateUserChannelsDialog()
        {
            InitializeComponent();
            // The range keeps an entered count between 1 and int.MaxValue, so a caller can cast it
            // to int without overflow. Only the control enforces this, so a value assigned to
            // NumberOfChannels in code is not checked.
            NumberOfChannelsControl.Range = new Range<double>(1, int.MaxValue);
            // Setting DialogResult to true closes a window opened with ShowDialog and makes that
            // call return true.
            DefaultButton.Click += (s, e) => { DialogResult = true; };
        }

        public string BaseName
        {
            get
            {
                return (string)GetValue(BaseNameProperty);
            }

            set
            {
                SetValue(BaseNameProperty, value);
            }
        }

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }

            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        public string Units
        {
            get
            {
                return (string)GetValue(UnitsProperty);
            }

            set
            {
                SetValue(UnitsProperty, value);
            }
        }

        public double DefaultValue
        {
            get
            {
                return (double)GetValue(DefaultValueProperty);
            }

            set
            {
                SetValue(DefaultValueProperty, value);
            }
        }

        public double NumberOfChannels
        {
            get
            {
                return (double)GetValue(NumberOfChannelsProperty);
            }

            set
            {
                SetValue(NumberOfChannelsProperty, value);
            }
        }
    }
}

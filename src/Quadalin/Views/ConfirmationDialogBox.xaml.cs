/*
 * Code-behind for a yes-or-no dialog. Two dependency properties carry an instruction icon and
 * instruction text for the XAML to bind. The Yes handler sets DialogResult to true, which closes
 * the window and makes ShowDialog return true.
 */
using System.Windows;
using System.Windows.Media;

using Quadalin.Attributes;

namespace Quadalin.Views
{
    /// <summary>
    /// Asks a yes-or-no question: ShowDialog gives true for Yes. Content is the message.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public partial class ConfirmationDialogBox
    {
        /// <summary>
        /// Registered with a null default, so InstructionIcon is null until a caller or binding
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty InstructionIconProperty = DependencyProperty.Register(
            "InstructionIcon", typeof(ImageSource), typeof(ConfirmationDialogBox), new PropertyMetadata(null));

        public static readonly DependencyProperty InstructionTextProperty = DependencyProperty.Register(
            "InstructionText", typeof(string), typeof(ConfirmationDialogBox), new PropertyMetadata(null));

        public ConfirmationDialogBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindings and styles call GetValue and SetValue directly, so code added to these wrappers
        /// would be skipped by them.
        /// </summary>
        public ImageSource InstructionIcon
        {
            get { return (ImageSource)GetValue(InstructionIconProperty); }
            set { SetValue(InstructionIconProperty, value); }
        }

        public string InstructionText
        {
            get { return (string)GetValue(InstructionTextProperty); }
            set { SetValue(InstructionTextProperty, value); }
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            // Closing the window any other way leaves DialogResult unset, and ShowDialog then
            // returns false.
            DialogResult = true;
        }
    }
}

/*
 * Code-behind for a document viewer that builds its own ViewDocumentViewModel and unregisters it
 * from Messenger.Default once the window has closed.
 */
using System.Windows;

using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.ViewModels;

namespace Quadalin.Views
{
    /// <summary>
    /// Shows the document its ViewDocumentViewModel loads.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public partial class ViewDocumentDialogBox
    {
        public ViewDocumentDialogBox()
        {
            InitializeComponent();
            var viewModel = new ViewDocumentViewModel();
            Closed += (sender, e) => Messenger.Default.Unregister(viewModel);
            DataContext = viewModel;
        }

        /// <summary>
        /// This window does not listen for a CloseRequest from its view model, so this handler is
        /// the button's only way to close it.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.ViewModels;

namespace Quadalin.Views
{
    /// <summary>
    /// Edits the name and icon of the category its EditCategoryViewModel is bound to.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public partial class EditCategoryDialogBox
    {
        public EditCategoryDialogBox()
        {
            InitializeComponent();
            var viewModel = new EditCategoryViewModel();
            viewModel.CloseRequest += (sender, e) => Close();
            Closed += (sender, e) => Messenger.Default.Unregister(viewModel);
            DataContext = viewModel;
        }
    }
}

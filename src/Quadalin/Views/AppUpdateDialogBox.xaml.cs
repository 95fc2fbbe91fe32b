using Quadalin.Attributes;
using Quadalin.ViewModels;

namespace Quadalin.Views
{
    /// <summary>
    /// Shows what the update service says about this version.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public partial class AppUpdateDialogBox
    {
        public AppUpdateDialogBox()
        {
            InitializeComponent();
            var viewModel = new AppUpdateViewModel();
            viewModel.CloseRequest += (sender, e) => Close();
            DataContext = viewModel;
        }
    }
}

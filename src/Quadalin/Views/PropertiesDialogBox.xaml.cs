using System;

using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.ViewModels;

namespace Quadalin.Views
{
    /// <summary>
    /// The preferences dialog over a PropertiesViewModel; it closes when the view model asks.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public partial class PropertiesDialogBox
    {
        public PropertiesDialogBox()
        {
            InitializeComponent();
            var viewModel = new PropertiesViewModel();
            viewModel.CloseRequest += (sender, e) => Close();
            Closed += (sender, e) => Messenger.Default.Unregister(viewModel);
            DataContext = viewModel;
        }
    }
}

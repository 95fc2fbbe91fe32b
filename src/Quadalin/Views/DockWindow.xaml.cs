using Quadalin.Attributes;
using Quadalin.ViewModels;

namespace Quadalin.Views
{
    /// <summary>
    /// The dock's main window: its items host drags and drops through one DockDragDropAdvisor.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public partial class DockWindow
    {
        private readonly DockDragDropAdvisor advisor;

        public DockWindow()
        {
            InitializeComponent();
            // The advisor listens before the view model loads, so it hears the drag-and-drop
            // behaviour that Settings holds.
            advisor = new DockDragDropAdvisor();
            DataContext = new DockViewModel();
            DragDropManager.SetDragSourceAdvisor(ItemsHost, advisor);
            DragDropManager.SetDropTargetAdvisor(ItemsHost, advisor);
        }
    }
}

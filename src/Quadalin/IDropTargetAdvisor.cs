namespace Quadalin
{
    using System;
    using System.Windows;
    using Quadalin.Attributes;

    /// <summary>
    /// Drop target contract: chooses the feedback effect, gives a visual while dragging, and
    /// applies the data on drop.
    /// </summary>
    [Author("Sample Author", Version = 1)]
    interface IDropTargetAdvisor
    {
        UIElement TargetUI { get; set; }

        DragDropEffects SuggestedFeedbackEffect { get; }

        /// <summary>
        /// perform the action once the drop has been executed
        /// </summary>
        void OnDropCompleted(IDataObject obj, Point dropPoint);

        /// <summary>
        /// what feedback should be given - copy/move/none
        /// </summary>
        DragDropEffects GetFeedbackEffects(IDataObject obj);

        /// <summary>
        /// provide UIElement visual feedback for the drag
        /// </summary>
        UIElement GetVisualFeedback(IDataObject obj);

        /// <summary>
        /// sometimes the UIElement that will hold the data
        /// may need to be offset since the place where you grab
        /// the drag object (datagrid row for example) may not be at
        /// the start of that object
        /// </summary>
        Point GetOffsetPoint(IDataObject obj);
    }
}

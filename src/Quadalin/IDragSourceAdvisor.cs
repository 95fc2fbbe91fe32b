namespace Quadalin
{
    using System;
    using System.Windows;
    using Quadalin.Attributes;

    /// <summary>
    /// Drag source contract: decides what may be dragged, supplies the data, and cleans up once the
    /// drop reports its final effects.
    /// </summary>
    [Author("Sample Author", Version = 1)]
    interface IDragSourceAdvisor
    {
        UIElement SourceUI { get; set; }

        DragDropEffects AllowedEffects { get; }

        /// <summary>
        /// Get the data object to drag
        /// </summary>
        DataObject GetDataObject(UIElement draggedElt, Point offsetPoint);

        void OnDragCanceled(UIElement draggedElt, Point dragStartPoint);

        /// <summary>
        /// Finish a previous drag operation.
        /// The advisor can choose to do nothing or remove what it
        /// has dragged.  For example, if the drag is move, the
        /// dragged item should be removed.
        /// </summary>
        void FinalizeDrag(UIElement draggedElt, DragDropEffects finalEffects);

        /// <summary>
        /// Determines if a UIElement should allow itself to be dragged.
        /// </summary>
        bool IsDraggable(UIElement draggedElt);
    }
}

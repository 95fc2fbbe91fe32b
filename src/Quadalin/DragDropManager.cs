namespace Quadalin
{
    using System;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Quadalin.Attributes;

    /// <summary>
    /// Runs drag and drop for an element through its advisors: the source advisor decides what is
    /// dragged and how a drag ends, the target advisor what a drop may do and what it does.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    internal static class DragDropManager
    {
        /// <summary>
        /// Setting a source advisor hooks the element's preview mouse events, and setting null
        /// unhooks them, so dragging from an element starts and stops with this value.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty = DependencyProperty.RegisterAttached(
            "DragSourceAdvisor", typeof(IDragSourceAdvisor), typeof(DragDropManager), new PropertyMetadata(null, OnDragSourceAdvisorChanged));

        /// <summary>
        /// Setting a target advisor also sets AllowDrop, and setting null clears it, so the element
        /// takes drops only while it has an advisor.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty = DependencyProperty.RegisterAttached(
            "DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(DragDropManager), new PropertyMetadata(null, OnDropTargetAdvisorChanged));

        // One drag runs at a time, so its state is kept here.
        private static UIElement draggedElement;
        /// <summary>
        /// Relative to the source element and taken at mouse down. Later moves are measured against
        /// it, and it is passed to OnDragCanceled.
        /// </summary>
        private static Point dragStartPoint;
        /// <summary>
        /// True only while DoDragDrop runs for a drag started here. It blocks a second drag and
        /// tells targets whether they can show feedback.
        /// </summary>
        private static bool isDragging;
        /// <summary>
        /// Set only by Escape during the current drag, and reset before each drag.
        /// </summary>
        private static bool dragCanceled;
        /// <summary>
        /// At most one feedback adorner exists; RemoveAdorner runs before a new one is made.
        /// </summary>
        private static FeedbackAdorner adorner;
        private static Point adornerOffset;

        #region Attached properties

        public static void SetDragSourceAdvisor(UIElement element, IDragSourceAdvisor advisor)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "element is null");
            }

            element.SetValue(DragSourceAdvisorProperty, advisor);
        }

        public static IDragSourceAdvisor GetDragSourceAdvisor(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "element is null");
            }

            return (IDragSourceAdvisor)element.GetValue(DragSourceAdvisorProperty);
        }

        public static void SetDropTargetAdvisor(UIElement element, IDropTargetAdvisor advisor)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "element is null");
            }

            element.SetValue(DropTargetAdvisorProperty, advisor);
        }

        public static IDropTargetAdvisor GetDropTargetAdvisor(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "element is null");
            }

            return (IDropTargetAdvisor)element.GetValue(DropTargetAdvisorProperty);
        }

        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            // The handlers are removed first so that replacing one advisor with another never adds
            // them twice. Removing a handler that was never added does nothing.
            element.PreviewMouseLeftButtonDown -= OnSourceMouseDown;
            element.PreviewMouseMove -= OnSourceMouseMove;
            element.PreviewMouseLeftButtonUp -= OnSourceMouseUp;
            var advisor = e.NewValue as IDragSourceAdvisor;
            if (advisor == null)
                return;
            // The advisor learns its element before any mouse event can reach it.
            advisor.SourceUI = element;
            element.PreviewMouseLeftButtonDown += OnSourceMouseDown;
            element.PreviewMouseMove += OnSourceMouseMove;
            element.PreviewMouseLeftButtonUp += OnSourceMouseUp;
        }

        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewDragEnter -= OnTargetDragEnter;
            element.PreviewDragOver -= OnTargetDragOver;
            element.PreviewDragLeave -= OnTargetDragLeave;
            element.PreviewDrop -= OnTargetDrop;
            var advisor = e.NewValue as IDropTargetAdvisor;
            // Without AllowDrop, WPF raises no drag events on this element.
            element.AllowDrop = advisor != null;
            if (advisor == null)
                return;
            advisor.TargetUI = element;
            element.PreviewDragEnter += OnTargetDragEnter;
            element.PreviewDragOver += OnTargetDragOver;
            element.PreviewDragLeave += OnTargetDragLeave;
            element.PreviewDrop += OnTargetDrop;
        }

        #endregion

        #region Drag source

        private static void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = (UIElement)sender;
            var advisor = GetDragSourceAdvisor(source);
            // Cleared first so that a press on nothing draggable can't start a drag with an
            // element left over from before. The walk stops at the source itself, so the source is
            // never the dragged element.
            draggedElement = null;
            // The dragged element is the nearest one under the mouse that the advisor accepts.
            for (var element = e.OriginalSource as DependencyObject; element != null && element != source; element = VisualTreeHelper.GetParent(element))
            {
                var candidate = element as UIElement;
                if (candidate != null && advisor.IsDraggable(candidate))
                {
                    draggedElement = candidate;
                    dragStartPoint = e.GetPosition(source);
                    break;
                }

                // VisualTreeHelper.GetParent takes only a Visual or Visual3D, so the walk ends at
                // the first element that is not a Visual.
                if (!(element is Visual))
                    break;
            }
        }

        private static void OnSourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button before the mouse has moved far enough drops the pending drag.
            draggedElement = null;
        }

        private static void OnSourceMouseMove(object sender, MouseEventArgs e)
        {
            // A move during a running drag, or a move without the left button held, starts
            // nothing.
            if (draggedElement == null || isDragging || e.LeftButton != MouseButtonState.Pressed)
                return;
            var source = (UIElement)sender;
            var moved = e.GetPosition(source) - dragStartPoint;
            // The drag waits until the mouse passes the system drag distance on either axis. With
            // limits of 4 px, a move of (3, 3) waits and a move of (4, 0) starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            var advisor = GetDragSourceAdvisor(source);
            var element = draggedElement;
            // Cleared before the drag starts, so another drag needs a new press.
            draggedElement = null;
            // The position passed is relative to the dragged element. If the advisor returns no
            // data, nothing is dragged.
            var data = advisor.GetDataObject(element, e.GetPosition(element));
            if (data == null)
                return;

            // Set before DoDragDrop so that targets entered during the drag can show feedback.
            isDragging = true;
            dragCanceled = false;
            // Hooked only for the length of this drag, so Escape handling never outlives it.
            element.QueryContinueDrag += OnQueryContinueDrag;
            DragDropEffects effects;
            try
            {
                effects = DragDrop.DoDragDrop(element, data, advisor.AllowedEffects);
            }
            finally
            {
                // Runs even if DoDragDrop throws, so the handler and the flag never stay set.
                element.QueryContinueDrag -= OnQueryContinueDrag;
                isDragging = false;
            }

            // OnDragCanceled comes before FinalizeDrag. FinalizeDrag runs for every drag that
            // began, canceled or not.
            if (dragCanceled)
                advisor.OnDragCanceled(element, dragStartPoint);
            advisor.FinalizeDrag(element, effects);
        }

        private static void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Only Escape is handled here; every other case keeps the default behavior.
            if (!e.EscapePressed)
                return;
            dragCanceled = true;
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        #endregion

        #region Drop target

        private static void OnTargetDragEnter(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var advisor = GetDropTargetAdvisor(target);
            // Any feedback left from an earlier target goes first, so only one adorner exists.
            // Feedback is built only for a drag started by this manager.
            RemoveAdorner();
            // Only a drag begun here carries what the advisor's feedback is made from.
            if (isDragging && advisor.GetFeedbackEffects(e.Data) != DragDropEffects.None)
            {
                // With no adorner layer above the target, no feedback is shown, but the drop still
                // works.
                var layer = AdornerLayer.GetAdornerLayer(target);
                if (layer != null)
                {
                    adorner = new FeedbackAdorner(target, advisor.GetVisualFeedback(e.Data));
                    // This offset is subtracted from the mouse position on each DragOver to place
                    // the feedback.
                    adornerOffset = advisor.GetOffsetPoint(e.Data);
                    layer.Add(adorner);
                }
            }

            // Entering sets the effects and places the feedback exactly as a move would.
            OnTargetDragOver(sender, e);
        }

        private static void OnTargetDragOver(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            // With the mouse at (100, 40) and an offset of (16, 16), the feedback's top left
            // corner goes to (84, 24) in target coordinates.
            e.Effects = GetDropEffect(GetDropTargetAdvisor(target), e);
            if (adorner != null)
                adorner.MoveTo(e.GetPosition(target) - (Vector)adornerOffset);
            // Marking the preview event handled keeps later handlers, including the bubbling
            // DragOver, from changing Effects.
            e.Handled = true;
        }

        private static void OnTargetDragLeave(object sender, DragEventArgs e)
        {
            // The feedback is rebuilt when the mouse enters a target again.
            RemoveAdorner();
            e.Handled = true;
        }

        private static void OnTargetDrop(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var advisor = GetDropTargetAdvisor(target);
            // The feedback is gone before the advisor acts on the drop.
            RemoveAdorner();
            e.Effects = GetDropEffect(advisor, e);
            // The advisor completes the drop only when the effect is not None.
            if (e.Effects != DragDropEffects.None)
                advisor.OnDropCompleted(e.Data, e.GetPosition(target));
            e.Handled = true;
        }

        /// <summary>
        /// Where a drop may both copy and move, the advisor suggests one and the switch key gives
        /// the other: Ctrl copies and Shift moves, as in Windows.
        /// </summary>
        private static DragDropEffects GetDropEffect(IDropTargetAdvisor advisor, DragEventArgs e)
        {
            // Only effects that both the advisor offers and the source allows are considered.
            var effects = advisor.GetFeedbackEffects(e.Data) & e.AllowedEffects;
            var copyOrMove = DragDropEffects.Copy | DragDropEffects.Move;
            if ((effects & copyOrMove) == copyOrMove)
            {
                if ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
                    return DragDropEffects.Copy;
                if ((e.KeyStates & DragDropKeyStates.ShiftKey) != 0)
                    return DragDropEffects.Move;
                // The advisor's suggestion is returned as it stands.
                return advisor.SuggestedFeedbackEffect;
            }

            // Otherwise the first single effect in the order Move, Copy, Link wins. Copy | Link
            // gives Copy, and Link alone gives Link.
            foreach (var effect in new[] { DragDropEffects.Move, DragDropEffects.Copy, DragDropEffects.Link })
                if ((effects & effect) != 0)
                    return effect;
            return DragDropEffects.None;
        }

        private static void RemoveAdorner()
        {
            if (adorner == null)
                return;
            // The layer is looked up from the adorned element, which is the one the adorner was
            // added to.
            var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
            if (layer != null)
                layer.Remove(adorner);
            // Cleared so that DragOver stops moving the removed adorner.
            adorner = null;
        }

        #endregion

        /// <summary>
        /// Shows the advisor's visual feedback under the mouse, above the target.
        /// </summary>
        private sealed class FeedbackAdorner : Adorner
        {
            private readonly UIElement feedback;
            private Point location;

            public FeedbackAdorner(UIElement adornedElement, UIElement feedback)
                : base(adornedElement)
            {
                this.feedback = feedback;
                // The feedback sits under the mouse; without this it would take hit tests meant
                // for the target.
                IsHitTestVisible = false;
                // The feedback joins the visual tree here. VisualChildrenCount and GetVisualChild
                // must report it as the one child.
                AddVisualChild(feedback);
            }

            public void MoveTo(Point point)
            {
                location = point;
                // Only arrange is redone; the feedback keeps the size it measured.
                InvalidateArrange();
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return feedback;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                feedback.Measure(constraint);
                return feedback.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The feedback is placed at location at its desired size, while the adorner takes
                // the whole final size.
                feedback.Arrange(new Rect(location, feedback.DesiredSize));
                return finalSize;
            }
        }
    }
}

namespace Quadalin.ControlLibrary
{
    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Quadalin.Attributes;

    /// <summary>
    /// Lays its children out in a row or a column, in order, and slides each one to its new slot.
    /// A child given a PreferredPosition moves to the slot nearest that point.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public class AnimatedPanel : Panel
    {
        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(200));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(AnimatedPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// A point in the items owner's coordinates, or in the panel's own where it has no owner.
        /// </summary>
        public static readonly DependencyProperty PreferredPositionProperty = DependencyProperty.RegisterAttached(
            "PreferredPosition", typeof(Point?), typeof(AnimatedPanel), new PropertyMetadata(null, OnPreferredPositionChanged));

        /// <summary>
        /// Where the child was last arranged, so the next arrange can slide it from there.
        /// </summary>
        private static readonly DependencyProperty SlotProperty = DependencyProperty.RegisterAttached(
            "Slot", typeof(Point?), typeof(AnimatedPanel), new PropertyMetadata(null));

        #region Properties

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static Point? GetPreferredPosition(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "element is null");
            }

            return (Point?)element.GetValue(PreferredPositionProperty);
        }

        public static void SetPreferredPosition(UIElement element, Point value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element", "element is null");
            }

            element.SetValue(PreferredPositionProperty, value);
        }

        #endregion

        #region Layout

        protected override Size MeasureOverride(Size availableSize)
        {
            var horizontal = Orientation == Orientation.Horizontal;
            double along = 0, across = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }

            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var horizontal = Orientation == Orientation.Horizontal;
            double offset = 0;
            foreach (UIElement child in InternalChildren)
            {
                var size = child.DesiredSize;
                var slot = horizontal
                    ? new Point(offset, (finalSize.Height - size.Height) / 2)
                    : new Point((finalSize.Width - size.Width) / 2, offset);
                offset += horizontal ? size.Width : size.Height;
                child.Arrange(new Rect(slot, size));
                SlideFromLastSlot(child, slot);
            }

            return finalSize;
        }

        /// <summary>
        /// Starts the child where it was drawn before and animates it into its new slot.
        /// </summary>
        private static void SlideFromLastSlot(UIElement child, Point slot)
        {
            var last = (Point?)child.GetValue(SlotProperty);
            child.SetValue(SlotProperty, slot);
            if (last == null || last.Value == slot)
                return;

            var transform = child.RenderTransform as TranslateTransform;
            if (transform == null)
                child.RenderTransform = transform = new TranslateTransform();
            // The current offset is kept, so a child that is still sliding carries on smoothly.
            transform.BeginAnimation(TranslateTransform.XProperty,
                new DoubleAnimation(last.Value.X + transform.X - slot.X, 0, SlideDuration));
            transform.BeginAnimation(TranslateTransform.YProperty,
                new DoubleAnimation(last.Value.Y + transform.Y - slot.Y, 0, SlideDuration));
        }

        #endregion

        #region Preferred position

        private static void OnPreferredPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var child = d as UIElement;
            if (child == null || e.NewValue == null)
                return;
            // Waits until the child has been added and laid out with the others.
            child.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                var panel = VisualTreeHelper.GetParent(child) as AnimatedPanel;
                if (panel != null)
                    panel.MoveToPreferredSlot(child);
            }));
        }

        private void MoveToPreferredSlot(UIElement child)
        {
            var point = GetPreferredPosition(child);
            if (point == null)
                return;
            child.ClearValue(PreferredPositionProperty);

            var owner = ItemsControl.GetItemsOwner(this);
            var target = owner != null ? owner.TranslatePoint(point.Value, this) : point.Value;
            var index = -1;
            var best = double.MaxValue;
            for (var i = 0; i < InternalChildren.Count; i++)
            {
                var slot = (Point?)InternalChildren[i].GetValue(SlotProperty);
                if (slot == null)
                    continue;
                var size = InternalChildren[i].RenderSize;
                var distance = (new Point(slot.Value.X + size.Width / 2, slot.Value.Y + size.Height / 2) - target).Length;
                if (distance < best)
                {
                    best = distance;
                    index = i;
                }
            }

            var current = InternalChildren.IndexOf(child);
            if (index < 0 || index == current)
                return;

            if (owner == null)
            {
                InternalChildren.RemoveAt(current);
                InternalChildren.Insert(index, child);
                return;
            }

            // An items host can't change its own children: the owner's source list is reordered.
            var list = owner.ItemsSource as IList;
            if (list == null)
                return;
            var item = owner.ItemContainerGenerator.ItemFromContainer(child);
            list.Remove(item);
            list.Insert(index, item);
        }

        #endregion
    }
}

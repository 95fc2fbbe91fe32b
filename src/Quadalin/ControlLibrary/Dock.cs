namespace Quadalin.ControlLibrary
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Quadalin.Attributes;

    /// <summary>
    /// The dock's window: it sits centred on an edge of the primary screen's work area, or roams
    /// where the user put it, and shows or hides itself as its RevealMode says.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public class Dock : Window
    {
        /// <summary>
        /// How much of a hidden dock's content, past its transparent margin, stays on screen for
        /// the mouse to touch.
        /// </summary>
        private const double HiddenStrip = 2;

        /// <summary>
        /// A dock let go this close to an edge docks there.
        /// </summary>
        private const double SnapDistance = 40;

        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(200));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Edge), typeof(Dock),
            new FrameworkPropertyMetadata(Edge.Bottom, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPositionChanged));

        public static readonly DependencyProperty RevealModeProperty = DependencyProperty.Register(
            "RevealMode", typeof(RevealMode), typeof(Dock), new PropertyMetadata(RevealMode.AlwaysOnTop, OnRevealModeChanged));

        public static readonly DependencyProperty EnableDraggingProperty = DependencyProperty.Register(
            "EnableDragging", typeof(bool), typeof(Dock), new PropertyMetadata(true));

        private static readonly DependencyPropertyKey OrientationPropertyKey = DependencyProperty.RegisterReadOnly(
            "Orientation", typeof(Orientation), typeof(Dock), new PropertyMetadata(Orientation.Horizontal));

        public static readonly DependencyProperty OrientationProperty = OrientationPropertyKey.DependencyProperty;

        private readonly DispatcherTimer intellihideTimer;
        private bool isHidden;
        private Point shownLocation;

        public Dock()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            Topmost = true;
            intellihideTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            intellihideTimer.Tick += OnIntellihideTick;
        }

        #region Properties

        public Edge Position
        {
            get { return (Edge)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public RevealMode RevealMode
        {
            get { return (RevealMode)GetValue(RevealModeProperty); }
            set { SetValue(RevealModeProperty, value); }
        }

        /// <summary>
        /// Whether the user may move the dock with the mouse.
        /// </summary>
        public bool EnableDragging
        {
            get { return (bool)GetValue(EnableDraggingProperty); }
            set { SetValue(EnableDraggingProperty, value); }
        }

        /// <summary>
        /// Horizontal on the top and bottom edges, vertical on the sides; a roaming dock keeps the
        /// last one.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
        }

        #endregion

        #region Position

        /// <summary>
        /// Places the dock on its edge again, as after a change of display or work area.
        /// </summary>
        public void InvalidatePosition()
        {
            if (Position == Edge.Roaming)
                return;
            MoveTo(GetLocation(isHidden), false);
        }

        /// <summary>
        /// Shown, the dock sits on the work area's edge; hidden, it goes past the screen's edge,
        /// so it covers no taskbar, leaving a strip of its content on screen.
        /// </summary>
        private Point GetLocation(bool hidden)
        {
            var area = SystemParameters.WorkArea;
            var content = Content as FrameworkElement;
            var margin = content == null ? new Thickness() : content.Margin;
            var centredLeft = area.Left + (area.Width - ActualWidth) / 2;
            var centredTop = area.Top + (area.Height - ActualHeight) / 2;
            switch (Position)
            {
                case Edge.Left:
                    return new Point(hidden ? HiddenStrip + margin.Right - ActualWidth : area.Left, centredTop);
                case Edge.Top:
                    return new Point(centredLeft, hidden ? HiddenStrip + margin.Bottom - ActualHeight : area.Top);
                case Edge.Right:
                    return new Point(hidden ? SystemParameters.PrimaryScreenWidth - HiddenStrip - margin.Left : area.Right - ActualWidth, centredTop);
                case Edge.Bottom:
                    return new Point(centredLeft, hidden ? SystemParameters.PrimaryScreenHeight - HiddenStrip - margin.Top : area.Bottom - ActualHeight);
                default:
                    return new Point(Left, Top);
            }
        }

        private void MoveTo(Point location, bool animate)
        {
            if (animate)
            {
                BeginAnimation(LeftProperty, new DoubleAnimation(location.X, SlideDuration));
                BeginAnimation(TopProperty, new DoubleAnimation(location.Y, SlideDuration));
                return;
            }

            BeginAnimation(LeftProperty, null);
            BeginAnimation(TopProperty, null);
            Left = location.X;
            Top = location.Y;
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dock = (Dock)d;
            var edge = (Edge)e.NewValue;
            if (edge == Edge.Top || edge == Edge.Bottom)
                dock.SetValue(OrientationPropertyKey, Orientation.Horizontal);
            else if (edge != Edge.Roaming)
                dock.SetValue(OrientationPropertyKey, Orientation.Vertical);
            if (edge == Edge.Roaming)
                dock.SetHidden(false);
            dock.InvalidatePosition();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidatePosition();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (!EnableDragging || e.ButtonState != MouseButtonState.Pressed)
                return;
            MoveTo(new Point(Left, Top), false);
            DragMove();
            // Let go near an edge, the dock docks there; anywhere else it roams.
            var area = SystemParameters.WorkArea;
            var edge = Edge.Roaming;
            var nearest = SnapDistance;
            CheckEdge(Edge.Left, Left - area.Left, ref edge, ref nearest);
            CheckEdge(Edge.Top, Top - area.Top, ref edge, ref nearest);
            CheckEdge(Edge.Right, area.Right - Left - ActualWidth, ref edge, ref nearest);
            CheckEdge(Edge.Bottom, area.Bottom - Top - ActualHeight, ref edge, ref nearest);
            if (edge == Position)
                InvalidatePosition();
            else
                SetCurrentValue(PositionProperty, edge);
        }

        private static void CheckEdge(Edge candidate, double distance, ref Edge edge, ref double nearest)
        {
            if (distance > nearest)
                return;
            nearest = distance;
            edge = candidate;
        }

        #endregion

        #region Reveal mode

        private static void OnRevealModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Dock)d).ApplyRevealMode();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            ApplyRevealMode();
        }

        private void ApplyRevealMode()
        {
            intellihideTimer.IsEnabled = RevealMode == RevealMode.Intellihide;
            Topmost = RevealMode != RevealMode.DesktopReveal;
            SetHidden(false);
            if (RevealMode == RevealMode.DesktopReveal)
                SendToBottom();
        }

        private void SetHidden(bool hidden)
        {
            // A roaming dock does not hide.
            if (Position == Edge.Roaming)
                hidden = false;
            if (hidden == isHidden)
                return;
            if (hidden)
                shownLocation = GetLocation(false);
            isHidden = hidden;
            // A dock made to roam while hidden comes back where it was last shown.
            MoveTo(hidden || Position != Edge.Roaming ? GetLocation(hidden) : shownLocation, true);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            SetHidden(false);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (RevealMode == RevealMode.HideOffScreen)
                SetHidden(true);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (RevealMode == RevealMode.DesktopReveal)
                SendToBottom();
        }

        /// <summary>
        /// Hides the dock while another window overlaps where it shows, unless the mouse is over
        /// it. The desktop, and windows that only touch the dock, as the taskbar on its edge, don't
        /// hide it.
        /// </summary>
        private void OnIntellihideTick(object sender, EventArgs e)
        {
            var source = PresentationSource.FromVisual(this) as HwndSource;
            if (source == null || IsMouseOver)
            {
                SetHidden(false);
                return;
            }

            var foreground = GetForegroundWindow();
            NativeRect rect;
            if (foreground == source.Handle || IsDesktop(foreground) || !GetWindowRect(foreground, out rect))
            {
                SetHidden(false);
                return;
            }

            var toDevice = source.CompositionTarget.TransformToDevice;
            var shown = GetLocation(false);
            var dockRect = new Rect(toDevice.Transform(shown), toDevice.Transform(new Point(shown.X + ActualWidth, shown.Y + ActualHeight)));
            var overlap = Rect.Intersect(dockRect, new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top));
            SetHidden(overlap.Width >= 1 && overlap.Height >= 1);
        }

        private static bool IsDesktop(IntPtr hwnd)
        {
            var className = new StringBuilder(32);
            GetClassName(hwnd, className, className.Capacity);
            return className.ToString() == "Progman" || className.ToString() == "WorkerW";
        }

        private void SendToBottom()
        {
            var handle = new WindowInteropHelper(this).Handle;
            if (handle != IntPtr.Zero)
                SetWindowPos(handle, new IntPtr(1), 0, 0, 0, 0, SwpNoSize | SwpNoMove | SwpNoActivate);
        }

        #endregion

        #region Native

        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out NativeRect rect);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        #endregion
    }
}

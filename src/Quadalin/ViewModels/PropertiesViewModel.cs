/*
 * Backs the settings dialog. It loads user settings into observable properties, and changes to
 * most of them go out at once as PropertyChangedMessage instances aimed at DockViewModel, so the
 * dock previews each edit live. It also listens for messages from DockViewModel about position and
 * reveal mode, so edits made on the dock flow back into the dialog. A propertiesChanged flag,
 * raised by every property notification after construction, decides whether Cancel asks the dock
 * to restore its earlier state and whether SaveOnCloseCommand asks it to save. Ok and Cancel set
 * the canceled flag before raising CloseRequest, and SaveOnCloseCommand reads that flag later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Quadalin.Common;
using Quadalin.ControlLibrary;
using Quadalin.Models;
using Quadalin.Properties;
using Quadalin.Attributes;
using Quadalin.Views;
using ScreenPositionChangedMessage = Quadalin.Common.PropertyChangedMessage<Quadalin.ControlLibrary.Edge>;
using RevealModeChangedMessage = Quadalin.Common.PropertyChangedMessage<Quadalin.ControlLibrary.RevealMode>;

namespace Quadalin.ViewModels
{
    /// <summary>
    ///     Provides access and changes aopplication configuration and user settings. This class cannot be inherited.
    /// </summary>
    [Author("Sample Author", Version = 1.0)]
    internal sealed class PropertiesViewModel : ObservableObject, ICloseable
    {
        /// <summary>
        ///     Indicates whether the application starts automatically upon successful system login.
        /// </summary>
        bool _runAtStartup;

        /// <summary>
        ///     Indicates whether indicators are visible to the user.
        /// </summary>
        bool _showIndicators;

        /// <summary>
        ///     Indicates whether items are locked.
        /// </summary>
        bool _lockItems;


        /// <summary>
        ///     Behavior dictating whether objects are dropped next to or onto the target object.
        /// </summary>
        DragAndDropBehavior _dndBehavior;

        /// <summary>
        ///     A value indicating whether the dock is positionied horizontaly or verticaly on the screen.
        /// </summary>
        Edge _screenPosition;

        /// <summary>
        ///     Indicates whether the user can modify the position of the dock with the mouse.
        /// </summary>
        bool _enableDragging;

        /// <summary>
        ///     The mode that describes how docked windows are displayed.
        /// </summary>
        RevealMode _revealMode;

        /// <summary>
        ///     Indicates whether the panel is automatically hidden.
        /// </summary>
        bool _isAutoHideEnabled;

        /// <summary>
        ///     Indicates whether the entire panel is made visible when an item is activated.
        /// </summary>
        bool _isBringIntoViewEnabled;

        /// <summary>
        ///     The size of the icons.
        /// </summary>
        double _iconSize;

        /// <summary>
        ///     The theme of the dock.
        /// </summary>
        string _theme;

        /// <summary>
        ///     The color of the items.
        /// </summary>
        Color _color;

        /// <summary>
        ///     The color intensity.
        /// </summary>
        double _colorIntensity;

        /// <summary>
        ///     The hover effect behavior by which the application responds when the mouse hovers over the dock.
        /// </summary>
        string _hoverEffect;

        /// <summary>
        ///     The click effect behavior by which the application responds when the user clicks or double-clicks on a dock item.
        /// </summary>
        string _clickEffect;

        /// <summary>
        ///     The icon effect behavior by which the application responds when the mouse hovers over the dock.
        /// </summary>
        string _iconEffect;

        /// <summary>
        ///     Indicates whether shadows are shown.
        /// </summary>
        bool _showShadows;

        /// <summary>
        ///     The version of the application.
        /// </summary>
        string _version;

        #region Constructor

        /// <summary>
        ///     Initializes a <see cref="PropertiesViewModel"/> as its default state.
        /// </summary>
        public PropertiesViewModel()
        {
            // Commands are plain delegates to private methods. None of them has a can-execute
            // check, so each runs every time it is invoked.
            RestoreDefaultsCommand = new RelayCommand<object>(RestoreDefaultsExecute);

            SetRevealModeCommand = new RelayCommand<RevealMode>(SetRevealModeExecute);
            // This class sends messages of these same two types itself. The handlers therefore
            // accept only messages whose source is a DockViewModel and that use the dock's own
            // property names.
            Messenger.Default.Register<ScreenPositionChangedMessage>(OnScreenPositionChanged);
            Messenger.Default.Register<RevealModeChangedMessage>(OnRevealModeChanged);

            CheckForUpdatesCommand = new RelayCommand<object>(CheckForUpdatesExecute);

            ViewHelpCommand = new RelayCommand<object>(ViewHelpExecute);

            ViewEULACommand = new RelayCommand<object>(ViewEULAExecute);
            OkCommand = new RelayCommand<object>(OkExecute);
            CancelCommand = new RelayCommand<object>(CancelExecute);
            SaveOnCloseCommand = new RelayCommand<object>(SaveOnCloseExecute);

            // These lists are the only values LoadSettings accepts for theme and effects, so they
            // must be filled before LoadSettings runs below. Icon effect names contain spaces, but
            // the stored setting is matched with its spaces removed.
            Themes = new ObservableCollection<string> { "Square", "Tile", "Rounded", "Translucent" };
            // paletteItems is filled by its field initializer, which runs before this constructor
            // body, so the view wraps a populated collection.
            ColorPaletteItems = new ListCollectionView(paletteItems);
            HoverEffects = new ObservableCollection<string> { "Magnify", "Shake", "None" };
            ClickEffects = new ObservableCollection<string> { "Jump", "Bounce", "Jelly", "None" };
            IconEffects = new ObservableCollection<string> { "Invert colors", "Ripple", "Drop shadow", "None" };

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Version = version.Major + "." + version.Minor + "." + version.Build;

            // LoadSettings assigns through the public setters. Each assignment raises
            // OnPropertyChanged and sends its message to the dock, which sets propertiesChanged as
            // a side effect.
            LoadSettings();
            // Clears the flag raised by the initial load, so an unedited dialog counts as
            // unchanged. Without this, Cancel would always ask the dock to restore and close would
            // always save.
            propertiesChanged = false;
        }
        #endregion

        #region Notifications

        /// <summary>
        /// Every notification marks the dialog as modified, including derived ones such as
        /// IsAutoHideEnabled. The flag is never cleared again after construction.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            propertiesChanged = true;
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Each On...Changed helper below follows this shape: it wraps the property name with its
        /// old and new values and restricts delivery to DockViewModel through TargetType. The
        /// setters call these helpers only after the field already holds the new value.
        /// </summary>
        void OnShowIndicatorsChanged(bool oldValue, bool newValue)
        {
            var message = new PropertyChangedMessage<bool>(this, "ShowIndicators", oldValue, newValue)
            { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnLockItemsChanged(bool oldValue, bool newValue)
        {
            var message = new PropertyChangedMessage<bool>(this, "LockItems", oldValue, newValue)
            { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnDragAndDropBehaviorChanged(DragAndDropBehavior oldValue, DragAndDropBehavior newValue)
        {
            var message = new PropertyChangedMessage<DragAndDropBehavior>(this, "DragAndDropBehavior", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        /// <summary>
        /// Derives two read-only flags from the new edge. Roaming turns both auto-hide and
        /// bring-into-view off. Any other edge turns auto-hide on, and also turns bring-into-view
        /// on unless the reveal mode is DesktopReveal. In that case bring-into-view keeps whatever
        /// value it already had.
        /// </summary>
        void OnScreenPositionChanged(Edge oldValue, Edge newValue)
        {
            if (newValue == Edge.Roaming)
            {
                IsAutoHideEnabled = false;
                IsBringIntoViewEnabled = false;
            }
            else
            {
                IsAutoHideEnabled = true;
                if (RevealMode != RevealMode.DesktopReveal)
                    IsBringIntoViewEnabled = true;
            }

            // The derived flags are updated before the dock is told about the new position. They
            // raise only PropertyChanged and send no dock message of their own.
            var message = new ScreenPositionChangedMessage(this, "ScreenPosition", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnEnableDraggingChanged(bool oldValue, bool newValue)
        {
            var message = new PropertyChangedMessage<bool>(this, "EnableDragging", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnRevealModeChanged(RevealMode oldValue, RevealMode newValue)
        {
            // Bring-into-view needs both a fixed edge and a reveal mode other than DesktopReveal.
            // For example, a fixed edge with AlwaysOnTop gives true, while Roaming or
            // DesktopReveal gives false.
            IsBringIntoViewEnabled = ScreenPosition != Edge.Roaming && newValue != RevealMode.DesktopReveal;

            var message = new RevealModeChangedMessage(this, "RevealMode", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnIconSizeChanged(double oldValue, double newValue)
        {
            var message = new PropertyChangedMessage<double>(this, "IconSize", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnThemeChanged(string oldValue, string newValue)
        {
            var message = new PropertyChangedMessage<string>(this, "Theme", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnColorChanged(Color oldValue, Color newValue)
        {
            var message = new PropertyChangedMessage<Color>(this, "Color", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnColorIntensityChanged(double oldValue, double newValue)
        {
            var message = new PropertyChangedMessage<double>(this, "ColorIntensity", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnHoverEffectChanged(string oldValue, string newValue)
        {
            var message = new PropertyChangedMessage<string>(this, "HoverEffect", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnClickEffectChanged(string oldValue, string newValue)
        {
            var message = new PropertyChangedMessage<string>(this, "ClickEffect", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnIconEffectChanged(string oldValue, string newValue)
        {
            var message = new PropertyChangedMessage<string>(this, "IconEffect", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }

        void OnShowShadowsChanged(bool oldValue, bool newValue)
        {
            var message = new PropertyChangedMessage<bool>(this, "ShowShadows", oldValue, newValue) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }
        #endregion

        #region ICloseable Members

        /// <summary>
        /// The attribute targets the event's compiler-generated backing delegate field, so
        /// subscribers are excluded if the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> CloseRequest;

        void OnCloseRequest(EventArgs e)
        {
            // Copies the delegate to a local before the null check, so a handler removed between
            // the check and the call cannot cause a null invocation.
            var handler = CloseRequest;
            if (handler != null) handler(this, e);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Reads every setting into its property in a fixed order. RevealMode is assigned before
        /// ScreenPosition, so OnScreenPositionChanged sees the loaded reveal mode when it derives
        /// IsBringIntoViewEnabled. The first failure stops the sequence, and properties later in
        /// the list keep their previous values.
        /// </summary>
        void LoadSettings()
        {
            try
            {
                // Auto-start is read from App rather than Settings. The Restore Defaults command
                // depends on that difference.
                RunAtStartup = App.AutoStart;
                ShowIndicators = Settings.Default.ShowIndicators;
                LockItems = Settings.Default.LockItems;

                // Parsing ignores case. A name that matches no RevealMode member throws, which
                // ends the load in the catch below.
                RevealMode = (RevealMode)Enum.Parse(typeof(RevealMode), Settings.Default.RevealMode, true);

                // A single stored bool chooses between the two drag-and-drop behaviors: true gives
                // MoveOrSwitchToCopy and false gives CopyOrSwitchToMove.
                DragAndDropBehavior = Settings.Default.ReverseDnDBehavior ? DragAndDropBehavior.MoveOrSwitchToCopy : DragAndDropBehavior.CopyOrSwitchToMove;

                ScreenPosition = (Edge)Enum.Parse(typeof(Edge), Settings.Default.Position, true);
                EnableDragging = Settings.Default.DragEnabled;
                IconSize = Settings.Default.IconSize;
                // Strips a trailing "Style" from the stored key. For example, "RoundedStyle"
                // becomes "Rounded", which is then checked against Themes.
                Theme = Regex.Replace(Settings.Default.Theme, "Style$", "");
                if (!Themes.Contains(Theme))
                    throw new InvalidDataException(Theme + " is not a valid theme key.");
                // The converter returns object, so the result is cast to a nullable Color and
                // checked before it is unboxed. A null result is turned into an exception that
                // reaches the catch.
                var colorPtr = (Color?)ColorConverter.ConvertFromString(Settings.Default.Color);
                if (colorPtr == null) throw new NullReferenceException("colorPtr is null");
                Color = (Color)colorPtr;
                ColorIntensity = Settings.Default.Opacity;
                HoverEffect = Settings.Default.HoverEffect;
                // The check runs after the setter, so an invalid value has already been stored and
                // sent to the dock before the exception jumps to the catch.
                if (!HoverEffects.Contains(HoverEffect))
                    throw new InvalidDataException(HoverEffect + " is not a valid value identifier.");
                ClickEffect = Settings.Default.ClickEffect;
                if (!ClickEffects.Contains(ClickEffect))
                    throw new InvalidDataException(ClickEffect + " is not a valid value identifier.");
                // In trial mode no icon effect is loaded from settings, and IconEffect keeps its
                // current value, which is null on the first load.
                if (!App.IsTrial)
                {
                    // Compares each list entry with its spaces removed, ignoring case. For
                    // example, a stored "dropshadow" selects "Drop shadow". Only the first match
                    // is taken.
                    foreach (var effect in IconEffects.Where(value => Regex.Replace(value, " ", "").Equals(Settings.Default.IconEffect, StringComparison.OrdinalIgnoreCase)))
                    {
                        IconEffect = effect;
                        break;
                    }
                    // A null IconEffect after the loop means nothing matched. That case is
                    // reported through the same catch as the other invalid values.
                    if (IconEffect == null)
                        throw new InvalidDataException(Settings.Default.IconEffect + " is not a valid value identifier.");
                }
                // Runs only if every earlier step succeeded.
                ShowShadows = Settings.Default.ShowShadows;
            }
            catch (Exception ex)
            {
                // Any failure while loading shows one corrupted-settings notice, with its reason,
                // and leaves the partly loaded values in place. The exception is not rethrown.
                AppNotifications.SettingsCorruptedError.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies a position the user changed on the dock. Going through the setter recomputes the
        /// derived flags and echoes a "ScreenPosition" message, whose source is this object, so
        /// this filter rejects it.
        /// </summary>
        void OnScreenPositionChanged(ScreenPositionChangedMessage message)
        {
            if (message.Source is DockViewModel && message.PropertyName.Equals("DockPosition"))
                ScreenPosition = message.NewValue;
        }

        void OnRevealModeChanged(RevealModeChangedMessage message)
        {
            // Same filter as the position handler, but for reveal mode. It is the only path,
            // besides the command and LoadSettings, that can change the privately set RevealMode.
            if (message.Source is DockViewModel && message.PropertyName.Equals("DockRevealMode"))
                RevealMode = message.NewValue;
        }
        #endregion

        /// <summary>
        /// Holds the fixed palette shown by ColorPaletteItems. The Color property is not limited to
        /// these entries, so a loaded color may match none of them.
        /// </summary>
        readonly ObservableCollection<ColorPaletteItem> paletteItems = new ObservableCollection<ColorPaletteItem>(CreateColorPaletteItems());

        /// <summary>
        /// Builds a new list of 16 entries on each call, and each entry pairs an RGB color with its
        /// display name.
        /// </summary>
        static List<ColorPaletteItem> CreateColorPaletteItems()
        {
            return new List<ColorPaletteItem>
			{
			    new ColorPaletteItem(Color.FromRgb(0x1b, 0xa1, 0xe2), "Cyan"),
				new ColorPaletteItem(Color.FromRgb(0x00, 0x7f, 0xff), "Azure"),
				new ColorPaletteItem(Color.FromRgb(0x6a, 0x00, 0xff), "Indigo"),
				new ColorPaletteItem(Color.FromRgb(0x60, 0xa9, 0x17), "Leaf"),
				new ColorPaletteItem(Color.FromRgb(0xa4, 0xc4, 0x00), "Lime"),
				new ColorPaletteItem(Color.FromRgb(0xff, 0xff, 0x00), "Yellow"),
				new ColorPaletteItem(Color.FromRgb(0xf0, 0xa3, 0x0a), "Amber"),
				new ColorPaletteItem(Color.FromRgb(0xda, 0x4c, 0x4c), "Ruby"),
				new ColorPaletteItem(Color.FromRgb(0xd8, 0x00, 0x73), "Magenta"),
				new ColorPaletteItem(Color.FromRgb(0xf4, 0x72, 0xd0), "Pink"),
				new ColorPaletteItem(Color.FromRgb(0xaa, 0x00, 0xff), "Violet"),
				new ColorPaletteItem(Color.FromRgb(0x76, 0x60, 0x8a), "Mauve"),
				new ColorPaletteItem(Color.FromRgb(0x87, 0x79, 0x4e), "Taupe"),
				new ColorPaletteItem(Color.FromRgb(0x82, 0x00, 0x2c), "Maroon"),
				new ColorPaletteItem(Color.FromRgb(0x64, 0x76, 0x87), "Steel"),
				new ColorPaletteItem(Color.FromRgb(0xf0, 0xf0, 0xf0), "Frost")
			};
        }

        #region RestoreDefaultsCommand
        public RelayCommand<object> RestoreDefaultsCommand { get; private set; }

        /// <summary>
        /// Asks for confirmation, then resets the stored settings and reloads them. The reload
        /// pushes every default value to the dock through the setters and marks the dialog as
        /// changed.
        /// </summary>
        void RestoreDefaultsExecute(object param)
        {
            var result = new ConfirmationDialogBox
            {
                Owner = Application.Current.MainWindow,
                Title = "Restore Default Settings",
                InstructionIcon = System.Drawing.SystemIcons.Warning.ConvertIconToBitmapSource(),
                InstructionText = "Are you sure you want to restore Quadalin default settings?",
                Content = "Restoring default settings will overwrite your customized\nuser settings."
            }.ShowDialog();

            // ShowDialog returns a nullable bool. A closed dialog (null) and a declined dialog
            // (false) both leave the settings untouched.
            if (result == null || !result.Value)
                return;

            Settings.Default.Reset();
            LoadSettings();
            // Auto-start is not part of Settings, so Reset does not cover it. The default is
            // set here, turning auto-start on if it is off, after the reload, which reads the
            // Run key that is written only when the dialog closes.
            if (!App.AutoStart) RunAtStartup = true;
        }
        #endregion

        #region RunAtStartup
        [Bindable(true, BindingDirection.TwoWay)]
        public bool RunAtStartup
        {
            get { return _runAtStartup; }
            // Unlike the other settings, this sends no dock message. The value only takes effect
            // in SaveOnCloseExecute.
            set
            {
                if (value == _runAtStartup)
                    return;
                _runAtStartup = value;
                OnPropertyChanged("RunAtStartup");
            }
        }


        #endregion

        #region ShowIndicators
        [Bindable(true, BindingDirection.TwoWay)]
        public bool ShowIndicators
        {
            get { return _showIndicators; }
            set
            {
                if (value == _showIndicators)
                    return;
                // The old value is kept so the dock message can carry both states. The message
                // goes out before PropertyChanged.
                var oldValue = _showIndicators;
                _showIndicators = value;
                OnShowIndicatorsChanged(oldValue, value);
                OnPropertyChanged("ShowIndicators");
            }
        }
        #endregion

        #region Lock items

        [Bindable(true, BindingDirection.TwoWay)]
        public bool LockItems
        {
            get { return _lockItems; }
            set
            {
                if (value == _lockItems)
                    return;
                var oldValue = _lockItems;
                _lockItems = value;
                OnLockItemsChanged(oldValue, value);
                OnPropertyChanged("LockItems");
            }
        }
        #endregion

        #region Behavior

        /// <summary>
        ///     Gets or sets the behavior dictating whether objects are dropped next to or onto the target object.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public DragAndDropBehavior DragAndDropBehavior
        {
            get { return _dndBehavior; }
            set
            {
                if (value == _dndBehavior)
                    return;
                var oldValue = _dndBehavior;
                _dndBehavior = value;
                // The dock hears about the change before bound views do. The same ordering holds
                // in the setters that follow.
                OnDragAndDropBehaviorChanged(oldValue, value);
                OnPropertyChanged("DragAndDropBehavior");
            }
        }
        #endregion

        #region ScreenPosition

        /// <summary>
        ///     Gets or sets a value indicating whether the dock is positionied horizontaly or verticaly on the screen.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public Edge ScreenPosition
        {
            get { return _screenPosition; }
            set
            {
                if (value == _screenPosition)
                    return;
                var oldValue = _screenPosition;
                _screenPosition = value;
                // Besides sending a message, this may change IsAutoHideEnabled and
                // IsBringIntoViewEnabled as a side effect.
                OnScreenPositionChanged(oldValue, value);
                OnPropertyChanged("ScreenPosition");
            }
        }
        #endregion

        #region EnableDragging

        /// <summary>
        ///     Gets or sets a value indicating whether the user may modify the position of the dock with the mouse.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public bool EnableDragging
        {
            get { return _enableDragging; }
            set
            {
                if (value == _enableDragging)
                    return;
                var oldValue = _enableDragging;
                _enableDragging = value;
                OnEnableDraggingChanged(oldValue, value);
                OnPropertyChanged("EnableDragging");
            }
        }
        #endregion

        #region RevealMode

        /// <summary>
        /// Bound one way only. The setter is private, so a view changes the mode through
        /// SetRevealModeCommand.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public RevealMode RevealMode
        {
            get { return _revealMode; }
            private set
            {
                if (value == _revealMode)
                    return;
                var oldValue = _revealMode;
                _revealMode = value;
                // Recomputes IsBringIntoViewEnabled before the dock message is sent.
                OnRevealModeChanged(oldValue, value);
                OnPropertyChanged("RevealMode");
            }
        }
        #endregion

        #region IsAutoHideEnabled

        /// <summary>
        /// Derived from ScreenPosition, and exposed read-only to views.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public bool IsAutoHideEnabled
        {
            get { return _isAutoHideEnabled; }
            private set
            {
                if (value == _isAutoHideEnabled)
                    return;
                _isAutoHideEnabled = value;
                OnPropertyChanged("IsAutoHideEnabled");
            }
        }
        #endregion

        #region IsBringIntoViewEnabled

        /// <summary>
        /// Derived from both ScreenPosition and RevealMode. It is false whenever the dock is
        /// Roaming.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public bool IsBringIntoViewEnabled
        {
            get { return _isBringIntoViewEnabled; }
            private set
            {
                if (value == _isBringIntoViewEnabled)
                    return;
                _isBringIntoViewEnabled = value;
                OnPropertyChanged("IsBringIntoViewEnabled");
            }
        }

        #region SetRevealModeCommand
        public RelayCommand<RevealMode> SetRevealModeCommand { get; private set; }

        /// <summary>
        /// Makes mode buttons behave as toggles. Choosing a different mode selects it. Choosing the
        /// current mode switches DesktopReveal to HideOffScreen, and any other current mode to
        /// AlwaysOnTop. For example, choosing AlwaysOnTop while it is already current changes
        /// nothing, because the setter sees an equal value.
        /// </summary>
        void SetRevealModeExecute(RevealMode mode)
        {
            if (RevealMode == RevealMode.DesktopReveal && RevealMode == mode)
                RevealMode = RevealMode.HideOffScreen;
            else
                RevealMode = RevealMode == mode
                    ? RevealMode.AlwaysOnTop
                    : mode;
        }
        #endregion

        #region IconSize

        [Bindable(true, BindingDirection.TwoWay)]
        public double IconSize
        {
            get { return _iconSize; }
            set
            {
                // Changes of 0.001 or less are ignored, so 32 to 32.0005 sends nothing. The
                // negated comparison also rejects NaN, because any comparison with NaN is false.
                if (!(Math.Abs(value - _iconSize) > 0.001))
                    return;
                var oldValue = _iconSize;
                _iconSize = value;
                OnIconSizeChanged(oldValue, value);
                OnPropertyChanged("IconSize");
            }
        }
        #endregion

        #region Themes

        [Bindable(true, BindingDirection.OneWay)]
        public ObservableCollection<string> Themes { get; private set; }

        #region Theme

        [Bindable(true, BindingDirection.TwoWay)]
        public string Theme
        {
            get { return _theme; }
            set
            {
                // The static string.Equals compares ordinally and accepts null on either side, so
                // the first assignment from null still counts as a change.
                if (string.Equals(_theme, value))
                    return;
                var oldValue = _theme;
                _theme = value;
                OnThemeChanged(oldValue, value);
                OnPropertyChanged("Theme");
            }
        }
        #endregion

        #endregion

        #region ColorPalette

        [Bindable(true, BindingDirection.OneWay)]
        public ICollectionView ColorPaletteItems { get; private set; }

        /// <summary>
        ///     Determines the color of the items.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public Color Color
        {
            get { return _color; }
            set
            {
                // The same early exit as the other setters: an equal value sends no message and
                // does not mark the dialog as changed.
                if (value.Equals(_color))
                    return;
                var oldValue = _color;
                _color = value;
                OnColorChanged(oldValue, value);
                OnPropertyChanged("Color");
            }
        }

        #region ColorIntensity

        /// <summary>
        ///     The color intensity.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public double ColorIntensity
        {
            get { return _colorIntensity; }
            set
            {
                // Uses the same 0.001 tolerance and NaN rejection as IconSize.
                if (!(Math.Abs(value - _colorIntensity) > 0.001))
                    return;
                var oldValue = _colorIntensity;
                _colorIntensity = value;
                OnColorIntensityChanged(oldValue, value);
                OnPropertyChanged("ColorIntensity");
            }
        }
        #endregion
        #endregion

        #endregion

        #region Effects

        #region HoverEffects

        [Bindable(true, BindingDirection.OneWay)]
        public ObservableCollection<string> HoverEffects { get; private set; }

        [Bindable(true, BindingDirection.TwoWay)]
        public string HoverEffect
        {
            get { return _hoverEffect; }
            set
            {
                // Ordinal comparison: a value that differs only in case counts as a change and is
                // sent to the dock.
                if (string.Equals(_hoverEffect, value))
                    return;
                var oldValue = _hoverEffect;
                _hoverEffect = value;
                OnHoverEffectChanged(oldValue, value);
                OnPropertyChanged("HoverEffect");
            }
        }
        #endregion

        #region ClickEffects

        [Bindable(true, BindingDirection.OneWay)]
        public ObservableCollection<string> ClickEffects { get; private set; }

        [Bindable(true, BindingDirection.TwoWay)]
        public string ClickEffect
        {
            get { return _clickEffect; }
            set
            {
                if (string.Equals(_clickEffect, value))
                    return;
                var oldValue = _clickEffect;
                _clickEffect = value;
                OnClickEffectChanged(oldValue, value);
                OnPropertyChanged("ClickEffect");
            }
        }
        #endregion

        #region IconEffects

        [Bindable(true, BindingDirection.OneWay)]
        public ObservableCollection<string> IconEffects { get; private set; }

        [Bindable(true, BindingDirection.TwoWay)]
        public string IconEffect
        {
            get { return _iconEffect; }
            set
            {
                // Assigned either by LoadSettings with an exact list entry, or by a binding.
                if (string.Equals(_iconEffect, value))
                    return;
                var oldValue = _iconEffect;
                _iconEffect = value;
                OnIconEffectChanged(oldValue, value);
                OnPropertyChanged("IconEffect");
            }
        }
        #endregion

        #region ShowShadows

        [Bindable(true, BindingDirection.TwoWay)]
        public bool ShowShadows
        {
            get { return _showShadows; }
            set
            {
                if (value == _showShadows)
                    return;
                var oldValue = _showShadows;
                _showShadows = value;
                OnShowShadowsChanged(oldValue, value);
                OnPropertyChanged("ShowShadows");
            }
        }
        #endregion

        #endregion

        #region Version

        [Bindable(true, BindingDirection.OneWay)]
        public string Version
        {
            get { return _version; }
            // Set once in the constructor. Its notification is cleared together with the others
            // when the constructor resets propertiesChanged.
            private set
            {
                if (string.Equals(value, _version))
                    return;
                _version = value;
                OnPropertyChanged("Version");
            }
        }
        #endregion

        #region CheckForUpdatesCommand
        public RelayCommand<object> CheckForUpdatesCommand { get; private set; }

        /// <summary>
        /// Keeps at most one update window open. An existing one is restored if minimized and
        /// brought forward. Otherwise a new window owned by the main window is shown without
        /// blocking.
        /// </summary>
        static void CheckForUpdatesExecute(object param)
        {
            var updateDlg = Application.Current.Windows.OfType<AppUpdateDialogBox>().FirstOrDefault();
            if (updateDlg != null)
            {
                if (updateDlg.WindowState == WindowState.Minimized)
                    updateDlg.WindowState = WindowState.Normal;
                updateDlg.Activate();
            }
            else
            {
                updateDlg = new AppUpdateDialogBox { Owner = Application.Current.MainWindow };
                updateDlg.Show();
            }
        }
        #endregion

        #region ViewHelpCommand
        public RelayCommand<object> ViewHelpCommand { get; private set; }

        /// <summary>
        /// Probes the online guide with a HEAD request that has a 3-second timeout, on a background
        /// task so the UI thread does not wait. An OK status opens the page in the default handler.
        /// Any other status is rethrown as a WebException so it takes the same path as network
        /// failures: the local user guide shipped next to the entry assembly.
        /// </summary>
        static void ViewHelpExecute(object param)
        {
            var url = new Uri("http://www.quadalin.example/userguide");
            var request = WebRequest.Create(url);
            request.Timeout = 3000; // Timeout after 3 seconds
            request.Method = "HEAD"; // Get header only - response body is discardable data

            Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // We got a HTTP response - show the help page
                            Process.Start(url.ToString());
                        }
                        else
                        {
                            // Converts a non-OK status into the exception type the catch below
                            // handles. Only WebException reaches that fallback.
                            throw new WebException("HTTP request error: " + response.StatusCode);
                        }
                    }
                }
                catch (WebException)
                {
                    // The local guide is opened through the shell. The using block only releases
                    // the returned process handle at once; using tolerates a null result.
                    using (Process.Start(Path.Combine(Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName, @"Resources\UserGuide\index.html")))
                    {
                    }
                }
            });
        }
        #endregion

        #region ViewEULACommand
        public RelayCommand<object> ViewEULACommand { get; private set; }

        /// <summary>
        /// Reuses an open document window if there is one. Otherwise it shows a new window owned by
        /// the properties dialog, then asks the window's view model through the messenger to load
        /// the license file, passing a callback for errors.
        /// </summary>
        void ViewEULAExecute(object param)
        {
            var documentDlg = Application.Current.Windows.OfType<ViewDocumentDialogBox>().FirstOrDefault();

            if (documentDlg != null)
            {
                documentDlg.Activate();
                return;
            }

            documentDlg = new ViewDocumentDialogBox
            {
                Title = "Quadalin - End User Licence Agreement",
                Owner = Application.Current.Windows.OfType<PropertiesDialogBox>().FirstOrDefault()
            };
            documentDlg.Show();
            var dirname = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The license is expected as license.rtf in the entry assembly's directory.
            var info = new FileInfo(dirname + "\\license.rtf");

            Action<object, Exception> callback = (sender, ex) =>
            {
                // Ignores reports from any sender other than this window's view model, and ignores
                // reports without an exception. A failure shows a missing-file notice with the
                // file name, or a general error, and then closes the empty window.
                if (!ReferenceEquals(sender, documentDlg.DataContext) || ex == null)
                    return;

                if (ex is FileNotFoundException)
                    AppNotifications.MissingFileError.Show(info.Name);
                else
                    AppNotifications.ApplicationError.Show(ex.Message);
                documentDlg.Close();
            };
            var message = new NotificationMessage<FileInfo, Exception>(this,
                ViewDocumentViewModel.Notifications.LoadDocument, info, callback)
            { TargetType = typeof(ViewDocumentViewModel) };
            Messenger.Default.Send(message);
        }
        #endregion

        #region OkCommand
        public RelayCommand<object> OkCommand { get; private set; }

        void OkExecute(object param)
        {
            // Marks the close as accepted, so SaveOnCloseExecute saves if anything changed.
            canceled = false;
            OnCloseRequest(EventArgs.Empty);
        }
        #endregion

        #region CancelCommand
        public RelayCommand<object> CancelCommand { get; private set; }

        /// <summary>
        /// Three states. It is null when the dialog closes through neither Ok nor a Cancel with
        /// changes, and SaveOnCloseExecute treats that the same as false.
        /// </summary>
        bool? canceled;

        bool propertiesChanged;

        void CancelExecute(object param)
        {
            // The dock only needs to restore if it received previews. Without changes, canceled is
            // left as it was.
            if (propertiesChanged)
            {
                var message = new NotificationMessage<object>(this, DockViewModel.Notifications.RestorePreviousState, null)
                { TargetType = typeof(DockViewModel) };
                Messenger.Default.Send(message);
                canceled = true;
            }

            OnCloseRequest(EventArgs.Empty);
        }
        #endregion

        #region SaveOnCloseCommand
        public RelayCommand<object> SaveOnCloseCommand { get; private set; }

        void SaveOnCloseExecute(object param)
        {
            // Skips the save when nothing changed or the close was a cancel that restored the
            // dock. Auto-start is written only after this check.
            if (!propertiesChanged || (canceled != null && canceled.Value))
                return;
            // Touches App.AutoStart only when it differs from the edited value, because nothing in
            // this class writes it anywhere else.
            if (App.AutoStart != RunAtStartup)
                App.AutoStart = RunAtStartup;
            var message = new NotificationMessage<object>(this, DockViewModel.Notifications.SaveCurrentState, null)
            { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
        }
        #endregion
    }
}

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

using Microsoft.VisualBasic.FileIO;

using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.ControlLibrary;
using Quadalin.Models;
using Quadalin.Properties;
using Quadalin.Views;

namespace Quadalin.ViewModels
{
    /// <summary>
    /// The dock's items and its state. It keeps the items between sessions, applies the changes the
    /// Properties dialog sends, and saves or restores its state in Settings when asked.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    internal sealed class DockViewModel : ObservableObject
    {
        /// <summary>
        /// Kept in the user's app data folder as one converted ItemInfo per line.
        /// </summary>
        private const string SessionFileName = "Session.dat";
        private const string ItemsFolderName = "Items";

        /// <summary>
        /// Senders must use these same Guids; a message with any other Guid is ignored.
        /// </summary>
        public static class Notifications
        {
            public static readonly Guid SaveCurrentSession = new Guid("2F0B6A51-8C3E-4D49-9B7A-1E5C2D8F4A10");
            public static readonly Guid RemoveDraggedItem = new Guid("A6D1C3E2-5B47-4F8A-8E19-7C2B0D4F6A21");
            public static readonly Guid AddDraggedItem = new Guid("5E8B2C71-9D06-4A3F-B1E4-3F7A6C9D2B32");
            public static readonly Guid MoveItemToDesktop = new Guid("C1F47A9E-2D85-4B6C-9A30-8E5D1B7C4F43");
            public static readonly Guid UpdateCategory = new Guid("7B3E9D15-6A2C-4F81-A5D7-2C9E4B1F8A54");
            public static readonly Guid RestorePreviousState = new Guid("E4A2B8C6-1F39-4D75-8B0E-6D3C5A9F2E65");
            public static readonly Guid SaveCurrentState = new Guid("9C5D1E7A-3B48-4E92-A6F1-4B8D2C6E0F76");
        }

        /// <summary>
        /// Each item's Tag holds its ItemInfo. Items are found by that reference and saved from it.
        /// </summary>
        private readonly ObservableCollection<Item> _items = new ObservableCollection<Item>();
        private bool _showIndicators;
        private bool _lockItems;
        private DragAndDropBehavior _dndBehavior;
        private Edge _position;
        private bool _enableDragging;
        private RevealMode _revealMode;
        private double _iconSize;
        private string _theme;
        private Color _color;
        private double _colorIntensity;
        private string _hoverEffect;
        private string _clickEffect;
        private string _iconEffect;
        private bool _showShadows;

        #region Constructor

        public DockViewModel()
        {
            LaunchCommand = new RelayCommand<Item>(LaunchExecute);
            PropertiesCommand = new RelayCommand<object>(PropertiesExecute);
            NewCategoryCommand = new RelayCommand<object>(NewCategoryExecute);
            EditCategoryCommand = new RelayCommand<Item>(EditCategoryExecute);
            ExitCommand = new RelayCommand<object>(ExitExecute);

            // The handlers are this class's own methods: the messages name DockViewModel as their
            // TargetType, and the messenger delivers those only to methods reflected on it.
            Messenger.Default.Register<NotificationMessage<object>>(OnStateNotification);
            Messenger.Default.Register<NotificationMessage<ItemInfo>>(OnItemNotification);
            Messenger.Default.Register<NotificationMessage<ItemInfo, Item>>(OnAddDraggedItem);
            Messenger.Default.Register<NotificationMessage<CategoryInfo, bool>>(OnUpdateCategory);
            Messenger.Default.Register<PropertyChangedMessage<bool>>(OnBooleanChanged);
            Messenger.Default.Register<PropertyChangedMessage<double>>(OnNumberChanged);
            Messenger.Default.Register<PropertyChangedMessage<string>>(OnTextChanged);
            Messenger.Default.Register<PropertyChangedMessage<Color>>(OnColorChanged);
            Messenger.Default.Register<PropertyChangedMessage<Edge>>(OnPositionChanged);
            Messenger.Default.Register<PropertyChangedMessage<RevealMode>>(OnRevealModeChanged);
            Messenger.Default.Register<PropertyChangedMessage<DragAndDropBehavior>>(OnDragAndDropBehaviorChanged);

            // State loads before the session. The session is also saved when the application
            // exits, so items are kept even without an explicit save.
            LoadState();
            LoadSession();
            Application.Current.Exit += OnApplicationExit;
        }

        #endregion

        #region Items and session

        [Bindable(true, BindingDirection.OneWay)]
        public ObservableCollection<Item> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Where the dock keeps its own copies of what was dropped on it.
        /// </summary>
        internal static string ItemsFolderPath
        {
            // MoveToDesktop moves only items whose path lies directly in this folder.
            get { return Path.Combine(App.UserAppDataPath, ItemsFolderName); }
        }

        /// <summary>
        /// A path in folder for name that no file or folder takes yet: "name", else "name (2)", ...
        /// </summary>
        internal static string GetFreePath(string folder, string name)
        {
            var path = Path.Combine(folder, name);
            // If "notes.txt" and "notes (2).txt" exist, this gives "notes (3).txt". A folder
            // "Photos" gives "Photos (2)". Numbering starts at 2, and the loop ends only at a free
            // name.
            for (var i = 2; File.Exists(path) || Directory.Exists(path); i++)
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name));
            return path;
        }

        private static string SessionFilePath
        {
            get { return Path.Combine(App.UserAppDataPath, SessionFileName); }
        }

        private static TypeConverter Converter
        {
            get { return TypeDescriptor.GetConverter(typeof(ItemInfo)); }
        }

        /// <summary>
        /// Reads the items of the last session, one ItemInfo a line; a file that can't be read
        /// leaves the dock empty.
        /// </summary>
        private void LoadSession()
        {
            // No session file means a first run with an empty dock.
            if (!File.Exists(SessionFilePath))
                return;
            try
            {
                // Blank lines are skipped.
                foreach (var line in File.ReadAllLines(SessionFilePath).Where(line => line.Length > 0))
                {
                    var info = Converter.ConvertFromString(line) as ItemInfo;
                    if (info == null)
                        throw new InvalidDataException("A line of the session file holds no item.");
                    _items.Add(CreateItem(info));
                }
            }
            catch (Exception ex)
            {
                // Items read before the failure are dropped, so the dock is never partly restored.
                _items.Clear();
                AppNotifications.UserDataCorruptedError.Show(ex.Message);
            }
        }

        private void SaveSession()
        {
            // The whole file is rewritten from the current items, in their order.
            File.WriteAllLines(SessionFilePath, _items.Select(item => Converter.ConvertToString(item.Tag)));
        }

        private static Item CreateItem(ItemInfo info)
        {
            // ItemType must name a type with a public parameterless constructor.
            var item = (Item)Activator.CreateInstance(info.ItemType);
            item.Tag = info;
            return item;
        }

        private Item FindItem(ItemInfo info)
        {
            // Items are matched by reference, the same rule ItemInfo.Equals keeps.
            return _items.FirstOrDefault(item => ReferenceEquals(item.Tag, info));
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            SaveSession();
        }

        #endregion

        #region Commands

        public RelayCommand<Item> LaunchCommand { get; private set; }

        /// <summary>
        /// Opens the item's file or folder; the item shows as running until the program it started
        /// exits.
        /// </summary>
        void LaunchExecute(Item item)
        {
            // An item with no info or no path does nothing.
            var info = item == null ? null : item.Tag as ItemInfo;
            if (info == null || info.FilePath == null)
                return;
            var path = info.FilePath.LocalPath;
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                AppNotifications.FileNotFoundError.Show(path);
                return;
            }

            // Process.Start returns null when no new process is started, for example when a
            // running program opens the file; the item is then not marked as running.
            var process = Process.Start(path);
            if (process == null)
                return;
            item.IsRunning = true;
            // Exited is raised only with EnableRaisingEvents set.
            process.EnableRaisingEvents = true;
            // Exited arrives off the UI thread, so IsRunning is set back through the item's
            // Dispatcher.
            process.Exited += (sender, e) => item.Dispatcher.BeginInvoke(new Action(() => item.IsRunning = false));
        }

        public RelayCommand<object> PropertiesCommand { get; private set; }

        void PropertiesExecute(object param)
        {
            // Only one Properties dialog exists; asking again restores and activates it.
            var dialog = Application.Current.Windows.OfType<PropertiesDialogBox>().FirstOrDefault();
            if (dialog != null)
            {
                if (dialog.WindowState == WindowState.Minimized)
                    dialog.WindowState = WindowState.Normal;
                dialog.Activate();
                return;
            }

            new PropertiesDialogBox { Owner = Application.Current.MainWindow }.Show();
        }

        public RelayCommand<object> NewCategoryCommand { get; private set; }

        void NewCategoryExecute(object param)
        {
            // The relative icon path is kept relative. The new category is saved at once.
            var info = new CategoryInfo("../Assets/Icons/default.ico") { DisplayName = "New category" };
            _items.Add(CreateItem(info));
            SaveSession();
        }

        public RelayCommand<Item> EditCategoryCommand { get; private set; }

        void EditCategoryExecute(Item category)
        {
            var info = category == null ? null : category.Tag as CategoryInfo;
            if (info == null)
                return;
            var dialog = new EditCategoryDialogBox { Owner = Application.Current.MainWindow };
            // The category is bound through the message before the dialog shows. ShowDialog blocks
            // until the dialog closes.
            var message = new NotificationMessage<CategoryInfo>(this, EditCategoryViewModel.Notifications.BindCategory, info)
            { TargetType = typeof(EditCategoryViewModel) };
            Messenger.Default.Send(message);
            dialog.ShowDialog();
        }

        public RelayCommand<object> ExitCommand { get; private set; }

        void ExitExecute(object param)
        {
            Application.Current.Shutdown();
        }

        #endregion

        #region Message handlers

        /// <summary>
        /// RestorePreviousState reads Settings again, which drops changes applied since the last
        /// SaveCurrentState.
        /// </summary>
        private void OnStateNotification(NotificationMessage<object> message)
        {
            if (message.Notification == Notifications.SaveCurrentSession)
                SaveSession();
            else if (message.Notification == Notifications.SaveCurrentState)
                SaveState();
            else if (message.Notification == Notifications.RestorePreviousState)
                LoadState();
        }

        private void OnItemNotification(NotificationMessage<ItemInfo> message)
        {
            // A removed item is saved only by a later session save or at exit.
            if (message.Notification == Notifications.RemoveDraggedItem)
            {
                var item = FindItem(message.Data);
                if (item != null)
                    _items.Remove(item);
            }
            else if (message.Notification == Notifications.MoveItemToDesktop)
            {
                // The session is saved right after the file moves.
                MoveToDesktop(message.Data);
                SaveSession();
            }
        }

        /// <summary>
        /// Only the dock's own copy moves to the desktop; an item that refers to a path elsewhere
        /// just leaves the dock.
        /// </summary>
        private static void MoveToDesktop(ItemInfo info)
        {
            // Only paths directly inside ItemsFolderPath move, compared ignoring case; a
            // subfolder's contents stay.
            if (info.FilePath == null)
                return;
            var path = info.FilePath.LocalPath;
            if (!string.Equals(Path.GetDirectoryName(path), ItemsFolderPath, StringComparison.OrdinalIgnoreCase))
                return;
            // A free name on the desktop means nothing already there is overwritten.
            var target = GetFreePath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Path.GetFileName(path));
            // A path that is neither a file nor a folder moves nothing.
            if (File.Exists(path))
                FileSystem.MoveFile(path, target);
            else if (Directory.Exists(path))
                FileSystem.MoveDirectory(path, target);
        }

        private void OnAddDraggedItem(NotificationMessage<ItemInfo, Item> message)
        {
            // Complete hands the new item back to the sender.
            if (message.Notification != Notifications.AddDraggedItem || message.Data == null)
                return;
            var item = CreateItem(message.Data);
            _items.Add(item);
            SaveSession();
            message.Complete(this, item);
        }

        private void OnUpdateCategory(NotificationMessage<CategoryInfo, bool> message)
        {
            // Only a category already in the dock is saved and confirmed.
            if (message.Notification != Notifications.UpdateCategory || FindItem(message.Data) == null)
                return;
            // The category was changed in place; its item shows the change by itself.
            SaveSession();
            message.Complete(this, true);
        }

        private void OnBooleanChanged(PropertyChangedMessage<bool> message)
        {
            switch (message.PropertyName)
            {
                case "ShowIndicators": ShowIndicators = message.NewValue; break;
                case "LockItems": LockItems = message.NewValue; break;
                case "EnableDragging": EnableDragging = message.NewValue; break;
                case "ShowShadows": ShowShadows = message.NewValue; break;
            }
        }

        private void OnNumberChanged(PropertyChangedMessage<double> message)
        {
            switch (message.PropertyName)
            {
                case "IconSize": IconSize = message.NewValue; break;
                case "ColorIntensity": ColorIntensity = message.NewValue; break;
            }
        }

        private void OnTextChanged(PropertyChangedMessage<string> message)
        {
            switch (message.PropertyName)
            {
                // The dialog offers "Tile"; the dock's style key is "TileStyle".
                case "Theme": Theme = message.NewValue + "Style"; break;
                case "HoverEffect": HoverEffect = message.NewValue; break;
                case "ClickEffect": ClickEffect = message.NewValue; break;
                // The dialog offers "Drop shadow"; the dock keeps "Dropshadow", which Item and the
                // dialog match ignoring case.
                case "IconEffect":
                    // Trial builds ignore the dialog's icon effect, and so does a null value.
                    // Every space is removed, so "Drop shadow" becomes "Dropshadow".
                    if (!App.IsTrial && message.NewValue != null)
                        IconEffect = Regex.Replace(message.NewValue, " ", "");
                    break;
            }
        }

        private void OnColorChanged(PropertyChangedMessage<Color> message)
        {
            if (message.PropertyName == "Color")
                Color = message.NewValue;
        }

        private void OnPositionChanged(PropertyChangedMessage<Edge> message)
        {
            // A change from the dialog goes through ChangePosition rather than the Position
            // setter, so it is not written to Settings until the state is saved.
            if (message.PropertyName == "ScreenPosition")
                ChangePosition(message.NewValue);
        }

        private void OnRevealModeChanged(PropertyChangedMessage<RevealMode> message)
        {
            if (message.PropertyName == "RevealMode")
                RevealMode = message.NewValue;
        }

        private void OnDragAndDropBehaviorChanged(PropertyChangedMessage<DragAndDropBehavior> message)
        {
            if (message.PropertyName == "DragAndDropBehavior")
                DragAndDropBehavior = message.NewValue;
        }

        #endregion

        #region State

        /// <summary>
        /// Takes every value from Settings; corrupted preferences keep what was read before.
        /// </summary>
        private void LoadState()
        {
            // Values are applied in order. The first one that fails stops the rest, so the earlier
            // ones are taken from Settings and the later ones keep their old values.
            try
            {
                var settings = Settings.Default;
                ShowIndicators = settings.ShowIndicators;
                LockItems = settings.LockItems;
                // True maps to MoveOrSwitchToCopy, and SaveState writes the same flag back.
                DragAndDropBehavior = settings.ReverseDnDBehavior ? DragAndDropBehavior.MoveOrSwitchToCopy : DragAndDropBehavior.CopyOrSwitchToMove;
                // The name is matched ignoring case; an unknown name throws and is caught below.
                ChangePosition((Edge)Enum.Parse(typeof(Edge), settings.Position, true));
                EnableDragging = settings.DragEnabled;
                RevealMode = (RevealMode)Enum.Parse(typeof(RevealMode), settings.RevealMode, true);
                IconSize = settings.IconSize;
                Theme = settings.Theme;
                // SaveState writes Color.ToString(), such as "#FF1E90FF", which reads back as the
                // same color. A malformed string throws.
                Color = (Color)ColorConverter.ConvertFromString(settings.Color);
                ColorIntensity = settings.Opacity;
                HoverEffect = settings.HoverEffect;
                ClickEffect = settings.ClickEffect;
                // Trial builds don't load the icon effect.
                IconEffect = App.IsTrial ? "None" : settings.IconEffect;
                ShowShadows = settings.ShowShadows;
            }
            catch (Exception ex)
            {
                AppNotifications.SettingsCorruptedError.Show(ex.Message);
            }
        }

        private void SaveState()
        {
            var settings = Settings.Default;
            settings.ShowIndicators = ShowIndicators;
            settings.LockItems = LockItems;
            // Any value other than MoveOrSwitchToCopy saves as false.
            settings.ReverseDnDBehavior = DragAndDropBehavior == DragAndDropBehavior.MoveOrSwitchToCopy;
            settings.Position = Position.ToString();
            settings.DragEnabled = EnableDragging;
            settings.RevealMode = RevealMode.ToString();
            settings.IconSize = IconSize;
            settings.Theme = Theme;
            settings.Color = Color.ToString();
            settings.Opacity = ColorIntensity;
            settings.HoverEffect = HoverEffect;
            settings.ClickEffect = ClickEffect;
            // In trial builds the stored icon effect is left as it was.
            if (!App.IsTrial)
                settings.IconEffect = IconEffect;
            settings.ShowShadows = ShowShadows;
            // Until Save runs, these values exist only in memory.
            settings.Save();
        }

        #endregion

        #region State properties

        [Bindable(true, BindingDirection.OneWay)]
        public bool ShowIndicators
        {
            get { return _showIndicators; }
            private set { if (value != _showIndicators) { _showIndicators = value; OnPropertyChanged("ShowIndicators"); } }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public bool LockItems
        {
            get { return _lockItems; }
            private set { if (value != _lockItems) { _lockItems = value; OnPropertyChanged("LockItems"); } }
        }

        /// <summary>
        /// Sent on as "DockDragAndDropBehavior" to the drag-and-drop advisor.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public DragAndDropBehavior DragAndDropBehavior
        {
            get { return _dndBehavior; }
            private set
            {
                if (value == _dndBehavior)
                    return;
                var oldValue = _dndBehavior;
                _dndBehavior = value;
                OnPropertyChanged("DragAndDropBehavior");
                // Sent only on a real change, after the field is set, with the old and new values.
                Messenger.Default.Send(new PropertyChangedMessage<DragAndDropBehavior>(this, "DockDragAndDropBehavior", oldValue, value));
            }
        }

        /// <summary>
        /// Bound two-way to the dock, which sets it when the user drags the dock to another edge;
        /// that change is kept in Settings at once.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public Edge Position
        {
            get { return _position; }
            set
            {
                // Settings are written only when the position actually changes.
                if (!ChangePosition(value))
                    return;
                Settings.Default.Position = value.ToString();
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Each change is sent on as "DockPosition".
        /// </summary>
        private bool ChangePosition(Edge value)
        {
            // Setting the same edge sends no message.
            if (value == _position)
                return false;
            var oldValue = _position;
            _position = value;
            OnPropertyChanged("Position");
            Messenger.Default.Send(new PropertyChangedMessage<Edge>(this, "DockPosition", oldValue, value));
            return true;
        }

        [Bindable(true, BindingDirection.OneWay)]
        public bool EnableDragging
        {
            get { return _enableDragging; }
            private set { if (value != _enableDragging) { _enableDragging = value; OnPropertyChanged("EnableDragging"); } }
        }

        /// <summary>
        /// Each change is sent on as "DockRevealMode".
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
                OnPropertyChanged("RevealMode");
                Messenger.Default.Send(new PropertyChangedMessage<RevealMode>(this, "DockRevealMode", oldValue, value));
            }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public double IconSize
        {
            get { return _iconSize; }
            private set { if (value != _iconSize) { _iconSize = value; OnPropertyChanged("IconSize"); } }
        }

        /// <summary>
        /// A style key: SquareStyle, TileStyle, RoundedStyle or TranslucentStyle.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public string Theme
        {
            get { return _theme; }
            private set { if (value != _theme) { _theme = value; OnPropertyChanged("Theme"); } }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public Color Color
        {
            get { return _color; }
            private set { if (value != _color) { _color = value; OnPropertyChanged("Color"); } }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public double ColorIntensity
        {
            get { return _colorIntensity; }
            private set { if (value != _colorIntensity) { _colorIntensity = value; OnPropertyChanged("ColorIntensity"); } }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public string HoverEffect
        {
            get { return _hoverEffect; }
            private set { if (value != _hoverEffect) { _hoverEffect = value; OnPropertyChanged("HoverEffect"); } }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public string ClickEffect
        {
            get { return _clickEffect; }
            private set { if (value != _clickEffect) { _clickEffect = value; OnPropertyChanged("ClickEffect"); } }
        }

        /// <summary>
        /// Without spaces, as stored, in any letter case: "InvertColors", "Ripple", "DropShadow" or "None".
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public string IconEffect
        {
            get { return _iconEffect; }
            private set { if (value != _iconEffect) { _iconEffect = value; OnPropertyChanged("IconEffect"); } }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public bool ShowShadows
        {
            get { return _showShadows; }
            private set { if (value != _showShadows) { _showShadows = value; OnPropertyChanged("ShowShadows"); } }
        }

        #endregion
    }
}

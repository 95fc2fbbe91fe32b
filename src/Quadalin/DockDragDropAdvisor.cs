/*
 * Handles dragging dock items and dropping items or files onto the dock, acting as both drag
 * source and drop target over one shared element. A drag removes the item from the dock through a
 * Messenger message and carries its data in custom clipboard formats. A cancel or a drop re-adds
 * the item at a point and sets a flag, and FinalizeDrag sends a move-to-desktop message when that
 * flag is still clear. Dropped files are added as items, and when the computed effects include
 * Copy they are first copied into the dock's items folder. The drag-and-drop mode arrives through
 * a Messenger subscription and decides the suggested feedback effect.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Quadalin.Attributes;
using Quadalin.ControlLibrary;
using Quadalin.Common;
using Quadalin.Models;
using Quadalin.ViewModels;

namespace Quadalin
{
    [Author("Sam Porter", Version=1.0)]
    internal class DockDragDropAdvisor : IDragSourceAdvisor, IDropTargetAdvisor
    {
        public DockDragDropAdvisor()
        {
            // Keeps the latest dock behavior in dndBehavior; only messages from a DockViewModel
            // for the named property are accepted.
            Messenger.Default.Register<PropertyChangedMessage<DragAndDropBehavior>>(OnDragAndDropBehaviorChanged);
        }

        #region IDragSourceAdvisor Members

        /// <summary>
        /// Shares the element field with TargetUI, so setting either property replaces both.
        /// </summary>
        public UIElement SourceUI
        {
            get { return element; }
            set { element = value; }
        }

        public DragDropEffects AllowedEffects
        {
            get { return DragDropEffects.Move; }
        }

        /// <summary>
        /// Returns null when the element's Tag is not an ItemInfo. Otherwise it removes the item
        /// from the dock before the drag starts, so a drop or cancel has to add it back.
        /// </summary>
        public DataObject GetDataObject(UIElement draggedElt, Point offsetPoint)
        {
            var itemInfo = draggedElt.GetValue(FrameworkElement.TagProperty) as ItemInfo;
            if (itemInfo == null)
                return null;

            var removeMsg = new NotificationMessage<ItemInfo>(this, DockViewModel.Notifications.RemoveDraggedItem, itemInfo) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(removeMsg);

            // Detached again in FinalizeDrag, so every drag attaches exactly one handler.
            draggedElt.GiveFeedback += DragSource_GiveFeedback;

            var data = new DataObject();
            data.SetData(ItemInfoFormat.Name, itemInfo);
            // Stores the element's bounds, the offset and a bitmap snapshot; GetOffsetPoint and
            // GetVisualFeedback read the last two back.
            data.SetData(ItemRectFormat.Name, VisualTreeHelper.GetDescendantBounds(draggedElt));
            data.SetData(OffsetPointFormat.Name, offsetPoint);
            data.SetData(DataFormats.Bitmap, CreateVisualBitmap(draggedElt));

            return data;
        }

        /// <summary>
        /// Puts the item back at the point where the drag started and sets finalized so
        /// FinalizeDrag does not move it to the desktop.
        /// </summary>
        public void OnDragCanceled(UIElement draggedElt, Point dragStartPoint)
        {
            var itemInfo = draggedElt.GetValue(FrameworkElement.TagProperty) as ItemInfo;
            if (itemInfo != null)
                AddDraggedItem(itemInfo, dragStartPoint);
            finalized = true;
        }

        /// <summary>
        /// Sends MoveItemToDesktop only when neither a cancel nor an item drop on this instance set
        /// finalized first. The flag is always reset afterwards, except when the Tag is not an
        /// ItemInfo.
        /// </summary>
        public void FinalizeDrag(UIElement draggedElt, DragDropEffects finalEffects)
        {
            draggedElt.GiveFeedback -= DragSource_GiveFeedback;
            if (!finalized)
            {
                var itemInfo = draggedElt.GetValue(FrameworkElement.TagProperty) as ItemInfo;
                if (itemInfo == null)
                    return;
                var msg = new NotificationMessage<ItemInfo>(this, DockViewModel.Notifications.MoveItemToDesktop, itemInfo) { TargetType = typeof(DockViewModel) };
                Messenger.Default.Send(msg);
            }
            finalized = false;
        }

        /// <summary>
        /// Only unlocked Item elements whose Tag is an ItemInfo can be dragged, which matches what
        /// GetDataObject needs.
        /// </summary>
        public bool IsDraggable(UIElement draggedElt)
        {
            var item = draggedElt as Item;
            return item != null && !item.IsLocked && (item.Tag is ItemInfo);
        }

        #endregion

        #region IDropTargetAdvisor Members

        public UIElement TargetUI
        {
            get { return element; }
            set { element = value; }
        }

        /// <summary>
        /// Move for the MoveOrSwitchToCopy behavior and Copy for any other value.
        /// </summary>
        public DragDropEffects SuggestedFeedbackEffect
        {
            get
            {
                return dndBehavior == DragAndDropBehavior.MoveOrSwitchToCopy
                    ? DragDropEffects.Move
                    : DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// An internal item is re-added at the drop point and marks the drag finalized, so the
        /// source does not also move it to the desktop.
        /// </summary>
        public void OnDropCompleted(IDataObject obj, Point dropPoint)
        {
            var itemInfo = obj.GetData(ItemInfoFormat.Name) as ItemInfo;
            if (itemInfo != null)
            {
                AddDraggedItem(itemInfo, dropPoint);
                finalized = true;
                return;
            }

            // Dropped files and folders become items. Where the drop may copy, the dock keeps its
            // own copy, so a move reported to the source loses nothing.
            if (!obj.GetDataPresent(DataFormats.FileDrop))
                return;
            // Only multiple paths or a single .lnk/.url keep the Copy bit from GetFeedbackEffects,
            // so a single folder or single other file is added by its original path.
            var keepCopy = (GetFeedbackEffects(obj) & DragDropEffects.Copy) != 0;
            foreach (var path in (string[])obj.GetData(DataFormats.FileDrop))
            {
                var itemPath = keepCopy ? CopyToItemsFolder(path) : path;
                // Uses the original path's name as the display name, even when the item points at
                // the copy.
                AddDraggedItem(new ItemInfo(typeof(Item), itemPath) { DisplayName = Path.GetFileNameWithoutExtension(path) }, dropPoint);
            }
        }

        /// <summary>
        /// Asks the dock to add the item; the re-created Item then takes the slot nearest position.
        /// A null item is ignored.
        /// </summary>
        private void AddDraggedItem(ItemInfo itemInfo, Point position)
        {
            // Runs only once the dock has created the Item; it ignores its first argument and
            // applies the captured drop position.
            Action<object, Item> assignPropertyAction = (o, item) =>
            {
                if (item != null)
                    AnimatedPanel.SetPreferredPosition(item, position);
            };
            var msg = new NotificationMessage<ItemInfo, Item>(this, DockViewModel.Notifications.AddDraggedItem,
                itemInfo, assignPropertyAction) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// Creates the items folder when needed and copies a folder recursively or a single file to
        /// the path GetFreePath returns. Copy errors propagate to the drop handler.
        /// </summary>
        private static string CopyToItemsFolder(string path)
        {
            Directory.CreateDirectory(DockViewModel.ItemsFolderPath);
            var copy = DockViewModel.GetFreePath(DockViewModel.ItemsFolderPath, Path.GetFileName(path));
            if (Directory.Exists(path))
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(path, copy);
            else
                File.Copy(path, copy);
            return copy;
        }

        /// <summary>
        /// Internal items only move. A file drop allows Copy|Move, except that a single folder or a
        /// single non-shortcut file allows only Link, and a single .lnk or .url allows
        /// Copy|Move|Link. Other data gets None.
        /// </summary>
        public DragDropEffects GetFeedbackEffects(IDataObject obj)
        {
            if (obj.GetDataPresent(ItemInfoFormat.Name))
                return DragDropEffects.Move;

            var effects = DragDropEffects.Copy | DragDropEffects.Move;
            if (obj.GetDataPresent(DataFormats.FileDrop))
            {
                var paths = (string[])obj.GetData(DataFormats.FileDrop);
                if (paths.Length == 1)
                {
                    if (Directory.Exists(paths[0]))
                        effects = DragDropEffects.Link;
                    else if (!(new[] { ".lnk", ".url" }).Any(ext => paths[0].EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                        effects = DragDropEffects.Link;
                    else
                        effects |= DragDropEffects.Link;
                }
            }
            else
                effects = DragDropEffects.None;

            return effects;
        }

        public UIElement GetVisualFeedback(IDataObject obj)
        {
            // Assumes the Bitmap format holds a BitmapSource, as GetDataObject stores it.
            var imgSource = (BitmapSource)obj.GetData(DataFormats.Bitmap);
            return new Image
            {
                Source = imgSource,
                // The bitmap's own size, in device-independent units like the item's.
                Width = imgSource.Width,
                Height = imgSource.Height,
                Opacity = 0.6
            };
        }

        public Point GetOffsetPoint(IDataObject obj)
        {
            // Unboxes the point stored under OffsetPointFormat, so the data must come from
            // GetDataObject.
            return (Point)obj.GetData(OffsetPointFormat.Name);
        }

        #endregion

        private UIElement element;
        private DragAndDropBehavior dndBehavior;
        /// <summary>
        /// Set by a cancel or an item drop and read and cleared by FinalizeDrag; it ties those
        /// callbacks together only when they reach the same instance.
        /// </summary>
        private bool finalized;

        private void OnDragAndDropBehaviorChanged(PropertyChangedMessage<DragAndDropBehavior> message)
        {
            if (message.Source is DockViewModel && message.PropertyName.Equals("DockDragAndDropBehavior"))
                dndBehavior = message.NewValue;
        }

        #region Drag Visuals

        /// <summary>
        /// Keeps default cursors while the effect overlaps Move. Otherwise, for example with None
        /// outside the dock, it shows the move-to-desktop cursor when one was created and marks the
        /// event handled.
        /// </summary>
        private void DragSource_GiveFeedback(object source, GiveFeedbackEventArgs e)
        {
            if ((e.Effects & AllowedEffects) != 0)
                return;
            e.UseDefaultCursors = false;
            if (MoveToDesktopCursor != null)
                Mouse.SetCursor(MoveToDesktopCursor);
            e.Handled = true;
        }

        /// <summary>
        /// Renders the element's bounds into a bitmap at the main window's DPI. An M11 of 1.5 gives
        /// 144 DPI, and without a presentation source it stays at 96.
        /// </summary>
        private static BitmapSource CreateVisualBitmap(UIElement elt)
        {
            var size = VisualTreeHelper.GetDescendantBounds(elt).Size;
            double dpiX = 96, dpiY = 96;

            var source = PresentationSource.FromVisual(Application.Current.MainWindow); 
            if (source != null && source.CompositionTarget != null)
            {
                dpiX = dpiX * source.CompositionTarget.TransformToDevice.M11;
                dpiY = dpiY * source.CompositionTarget.TransformToDevice.M22;
            }

            // Sizes are scaled to device pixels and rounded up so fractional bounds are not cut
            // off. For example, a width of 47.3 gives 48 pixels at 96 DPI and 71 at 144 DPI.
            var bitmap = new RenderTargetBitmap((int) Math.Ceiling(size.Width * dpiX / 96), (int) Math.Ceiling(size.Height * dpiY / 96), dpiX, dpiY, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (DrawingContext ctx = visual.RenderOpen())
            {
                var rect = new Rect(new Point(0, 0), new Size(size.Width, size.Height));
                // Stretch.None draws the element at its natural size into a rectangle at the
                // origin.
                var vb = new VisualBrush(elt) {Stretch = Stretch.None};
                ctx.DrawRectangle(vb, null, rect);
            }
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Registers named custom formats so this class can store item data in a DataObject and
        /// read it back.
        /// </summary>
        private static readonly DataFormat ItemInfoFormat = DataFormats.GetDataFormat("ItemInfo");
        private static readonly DataFormat ItemRectFormat = DataFormats.GetDataFormat("ItemRect");
        private static readonly DataFormat OffsetPointFormat = DataFormats.GetDataFormat("OffsetPoint");
        private static readonly Cursor MoveToDesktopCursor;

        /// <summary>
        /// Loads the cursor image from the application resources and re-encodes it as PNG into a
        /// memory stream, so that a System.Drawing.Bitmap can be built from it. The cursor's
        /// hotspot is its top-left corner.
        /// </summary>
        static DockDragDropAdvisor()
        {
            var bitmap = new BitmapImage(new Uri("pack://application:,,,/Resources/Cursors/movetodesktop.png"));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                using (var temp = new System.Drawing.Bitmap(stream))
                {
                    MoveToDesktopCursor = CursorUtilities.CreateCursor(temp, 0, 0);
                }
            }
        }

        #endregion
    }
}

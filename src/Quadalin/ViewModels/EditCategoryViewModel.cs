/*
 * Edits one category at a time: a BindCategory notification over the messenger binds a
 * CategoryInfo and copies its icon path, name, creation date and item count into observable
 * properties. The item count then follows the category's item collection. Any property change
 * after binding marks the editor as edited and rechecks OK, which is enabled only while bound and
 * IsValid holds. OK writes the icon and name back and sends an UpdateCategory message, and the
 * view closes only when the receiver completes with true; unedited OK and Cancel close at once.
 * Closing raises CloseRequest, then unhooks the category and clears the bound state so a later
 * bind can succeed.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;

using Microsoft.Win32;

using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.Models;

namespace Quadalin.ViewModels
{
    [Author("Jane Doe", Version = 1.0)]
	internal sealed class EditCategoryViewModel : ObservableObject, ICloseable
	{
		#region Private Members

		private Uri _iconPath;
		private string _displayName;
		private DateTime _creationDate;
		private int _itemsCount;

		private CategoryInfo info;

		/// <summary>
		/// Set by the first property change while bound; it decides whether OK writes back and
		/// waits for the update reply or simply closes.
		/// </summary>
		private bool edited;
		/// <summary>
		/// True from a successful bind until the next close; it blocks a second bind and gates the
		/// OK command.
		/// </summary>
		private bool isBound;

		#endregion /* Private Members */



		#region Public Members

		/// <summary>
		/// Raised when the view should be closed.
		/// </summary>
		[field: NonSerialized]
		public event EventHandler<EventArgs> CloseRequest;



		public static class Notifications
		{
			/// <summary>
			/// Id a bind message must carry; both bind handlers ignore messages tagged with any
			/// other id.
			/// </summary>
			public static readonly Guid BindCategory = new Guid("78F7C9A0-2BC6-48D1-92E6-BD1C508BBF2C");
		}

		#endregion /* Public Members */



		#region Constructors

		public EditCategoryViewModel()
		{
			ChangeIconCommand = new RelayCommand<object>(ChangeIconExecute);
			OkCommand = new RelayCommand<object>(OkExecute, CanOkExecute);
			CancelCommand = new RelayCommand<object>(CancelExecute);

			// Two bind forms are accepted: a plain message, and one whose sender is told through
			// Complete whether binding succeeded.
			Messenger.Default.Register<NotificationMessage<CategoryInfo>>(OnBindCategory);
			Messenger.Default.Register<NotificationMessage<CategoryInfo, Boolean>>(OnBindCategoryEx);

			
			/* Abide by WPF data binding rules and intializae all properties
			 * here because changes in validation rules in control templates are not detected.
			 */
			CategoryIconPath = new Uri("../Assets/Icons/default.ico", UriKind.Relative);
			CategoryDisplayName = String.Empty;
			CategoryItemsCount = 0;
		}

		#endregion /* Constructors */



		#region Base Class Overrides

		/// <summary>
		/// Called when a property was changed.
		/// </summary>
		protected override void OnPropertyChanged(String propertyName)
		{
			base.OnPropertyChanged(propertyName);
				
			// The values copied in while binding do not count as edits, because CategoryInfo is
			// assigned before isBound is set.
			if (isBound && !edited)
			{
				edited = true;
			}
			
			/* Check whether all property values are valid.
			 * If they are, the OK button will be enabled 
			 */
			OkCommand.RaiseCanExecuteChanged();
		} 

		#endregion /* Base Class Overrides */



		#region Private Managed Properties

		/// <summary>
		/// Gets the associated category GUID this view model was bound to.
		/// </summary>
		public Guid BoundCategoryGuid
		{
			// Before binding and after closing this returns Guid.Empty.
			get { return (isBound) ? (CategoryInfo.CategoryGuid) : (Guid.Empty); }
		}

		private CategoryInfo CategoryInfo 
		{ 
			get { return info; }
			set
			{ 
				// Reference check, so assigning the same category again neither subscribes twice
				// nor copies the values again.
				if (!Object.ReferenceEquals(value, info))
				{
					if (info != null)
					{
						// Unhook the previous category's collection so its changes stop updating
						// this editor.
						info.CategoryItems.CollectionChanged -= OnCategoryItemsChanged;
					}

					info = value;

					// A null value only unhooks; the displayed properties keep their last
					// contents.
					if (info != null)
					{
						info.CategoryItems.CollectionChanged += OnCategoryItemsChanged;
						CategoryIconPath = info.IconPath;
						CategoryDisplayName = info.DisplayName;
						CategoryCreationDate = info.CreationDate;
						CategoryItemsCount = info.CategoryItems.Count;
					}
				}
			}
		}
		
		#endregion /* Private Managed Properties */



		#region Public Managed Properties

		/// <summary>
		/// Gets or sets the icon path.
		/// </summary>
		[Bindable(true, BindingDirection.OneWay)]
		public Uri CategoryIconPath
		{
			get { return _iconPath; }
			private set { if (value != _iconPath) { _iconPath = value; OnPropertyChanged("CategoryIconPath"); } }
		}
		
		[Bindable(true, BindingDirection.TwoWay)]
		public string CategoryDisplayName
		{
			get { return _displayName; }
			set { if (!String.Equals(value, _displayName)) { _displayName = value; OnPropertyChanged("CategoryDisplayName"); } }
		}

		[Bindable(true, BindingDirection.OneWay)]
		public DateTime CategoryCreationDate
		{
			get { return _creationDate; }
			private set { if (!value.Equals(_creationDate)) { _creationDate = value; OnPropertyChanged("CategoryCreationDate"); } }
		}

		[Bindable(true, BindingDirection.OneWay)]
		public int CategoryItemsCount
		{
			get { return _itemsCount; }
			private set { if (!value.Equals(_itemsCount)) { _itemsCount = value; OnPropertyChanged("CategoryItemsCount"); } }
		}

		#endregion /* Public Managed Properties */



		#region Validation

		/// <summary>
		/// A null path is an error, and an absolute file Uri must name an existing file; relative
		/// Uris such as the default icon pass unchecked.
		/// </summary>
		private void ValidateCategoryIconPathProperty(out string errorMsg)
		{
			if (CategoryIconPath == null)
			{
				errorMsg = "The icon path must not be null.";
			}
			else if (CategoryIconPath.IsAbsoluteUri && CategoryIconPath.IsFile)
			{
				if (!File.Exists(CategoryIconPath.LocalPath))
				{
					errorMsg = "'" + CategoryIconPath.LocalPath + "'" + "\n" + "The specified icon path does not exist.";
					return;
				}
				
				errorMsg = null;
			}
			else
			{
				/* Presently, no image validation needed for pack Uris.
				 */
				errorMsg = null;
			}
		} 

		private void ValidateCategoryDisplayNameProperty(out string errorMsg)
		{
			if (String.IsNullOrWhiteSpace(CategoryDisplayName))
			{
				errorMsg = "A category name must contain at least one non-whitespace character.";
			}
			else if (CategoryDisplayName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
			{
				errorMsg = "A category name can't contain any of the following characters:" + "\n" + "\t" + @"\ / : * ? " + '"' + " < > |";
			}
			else
			{
				errorMsg = null;
			}
		}

		#endregion /* Validation */



		#region RelayCommands

		public RelayCommand<object> ChangeIconCommand
		{ 
			get; 
			private set; 
		}

		private void ChangeIconExecute(object param)
		{
			string filePath = ShowOpenFileDialog();
			// A cancelled dialog returns null and leaves the current icon unchanged.
			if (filePath == null)
			{
				return;
			}

			// A path that cannot form an absolute Uri is reported to the user instead of being
			// thrown.
			try
			{
				CategoryIconPath = new Uri(filePath, UriKind.Absolute);
			}
			catch (Exception)
			{
				AppNotifications.ApplicationError.Show("Failed to load image from file \"" + filePath + "\".");
			}
		}

		public RelayCommand<object> OkCommand
		{ 
			get; 
			private set; 
		}

		private void OkExecute(object param)
		{
			// Without edits nothing is written back and no update message is sent.
			if (edited)
			{
				/* Update the category data - If there are any changes.
				 */
				CategoryInfo.IconPath = this.CategoryIconPath;
				// The bound CategoryInfo is changed before the receiver confirms the update.
				CategoryInfo.DisplayName = this.CategoryDisplayName;

				var updateMsg = new NotificationMessage<CategoryInfo, Boolean>(
					this, 
					DockViewModel.Notifications.UpdateCategory, 
					CategoryInfo,
					delegate(object sender, Boolean completed)
					{
						if (completed)
						{
							/* The sender has successfully processed the
							 * notification and we can now close the view.
							 */
							OnCloseRequest(EventArgs.Empty);
						}
					}
				);

				// If no receiver completes the message with true, the view stays open and stays
				// bound.
				Messenger.Default.Send(updateMsg);
			}
			else
			{
				/* Close the view without changes.
				 */
				OnCloseRequest(EventArgs.Empty);
			}
		}

		private bool CanOkExecute(object param)
		{
			// IsValid comes from the base class, and isBound keeps OK disabled until a category
			// arrives.
			return (isBound && this.IsValid);
		}

		public RelayCommand<object> CancelCommand
		{ 
			get;
			private set; 
		}

		private void CancelExecute(object param)
		{
			OnCloseRequest(EventArgs.Empty);
		}

		#endregion /* RelayCommands */
		


		#region Base Class Overrides

		/// <summary>
		/// Returns a validation error message for the specified property.
		/// </summary>
		protected override string GetValidationError(string propertyName)
		{
			// The two properties below replace the base result with their own check; every other
			// property keeps the base result.
			string validationError = base.GetValidationError(propertyName);

			switch (propertyName)
			{
				case "CategoryIconPath":
					ValidateCategoryIconPathProperty(out validationError);
					break;

				case "CategoryDisplayName":
					ValidateCategoryDisplayNameProperty(out validationError);
					break;
			}

			return validationError;
		}

		#endregion /* Base Class Overrides */



		#region Event Handlers

		private void OnCategoryItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Reads the field directly, since this handler is attached only while info is set.
			CategoryItemsCount = info.CategoryItems.Count;
		}

		private void OnCloseRequest(EventArgs e)
		{
			// Copy the delegate before the null check so the check and the call use the same
			// handler list.
			var handler = CloseRequest;
			if (handler != null)
			{
				handler(this, e);
			}

			/* Release all previously acquired objects.
			 */
			CategoryInfo = null;
			// Cleared only after the handlers have run, so close handlers can still read
			// BoundCategoryGuid.
			isBound = false;
		}

		/// <summary>
		/// Silent form: the message is ignored when a category is already bound, when its data is
		/// null, or when it carries another id.
		/// </summary>
		private void OnBindCategory(NotificationMessage<CategoryInfo> message)
		{
			/* Do not bind to the specified view model if one is currently bound! 
			 */
			if (isBound || message.Data == null || message.Notification != Notifications.BindCategory)
			{
				return;
			}

			CategoryInfo = message.Data;
			isBound = true;
			
			/* This informs the UI that the viewmodel has been successfully bound.
			 */
			OkCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Reporting form: an empty or foreign message gets no reply, but a bind attempt while
		/// already bound is completed with false.
		/// </summary>
		private void OnBindCategoryEx(NotificationMessage<CategoryInfo, Boolean> message)
		{
			if (message.Data == null || message.Notification != Notifications.BindCategory)
			{
				return;
			}

			if (isBound)
			{
				message.Complete(this, false);
				return;
			}
			else
			{
				CategoryInfo = message.Data;
				isBound = true;
				message.Complete(this, true);
				
				/* This informs the UI that the viewmodel has been successfully bound.
				 */
				OkCommand.RaiseCanExecuteChanged();
			}
		}
		
		#endregion /* Event Handlers */



		#region Private Utility Functions

		private static string ShowOpenFileDialog()
		{
			var openDlg = new OpenFileDialog()
			{
				Title = "Select image",
				Multiselect = false,
				FileName = "Icon",
				DefaultExt = ".ico",
				Filter = "Image Files(*.ico;*.png;*.jpg;*.bmp;*.gif;*.tiff)|*.ico;*.bmp;*.png;*.jpg;*.gif;*.tiff"
			};

			bool? result = openDlg.ShowDialog();

			return ((result != null && result == true) ? openDlg.FileName : null);
		} 

		#endregion /* Private Utility Functions */
	}
}

/*
 * Shows a text or RTF file as a FlowDocument. A LoadDocument notification carrying a FileInfo
 * loads the file into a new document, choosing the RTF format by extension and plain text
 * otherwise. On failure the exception goes back through the message's completion and the shown
 * document stays unchanged. On success, hyperlinks found in the logical tree get a navigation
 * handler, the title and source are replaced, and completion is called with null. Only absolute
 * http and https links are opened, and every navigation request is marked handled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

using Quadalin.Attributes;
using Quadalin.Common;

namespace Quadalin.ViewModels
{
    [Author("Jane Doe", Version = 1.0)]
	internal sealed class ViewDocumentViewModel : ObservableObject
	{
		#region Private Members

		private string _docTitle;
		private IDocumentPaginatorSource _docSource;

		#endregion /* Private Members */



		#region Public Members

		public static class Notifications
		{
			public static readonly Guid LoadDocument = new Guid("565DB17E-3A50-4362-9B0C-C2D8B2990E9C");
		}

		#endregion /* Public Members */



		#region Constructors

		public ViewDocumentViewModel()
		{
			Messenger.Default.Register<NotificationMessage<FileInfo, Exception>>(OnLoadDocument);

			DocumentTitle = "Document Reader";
			DocumentSource = null;
		}

		#endregion /* Constructors */



		#region Properties

		[Bindable(true, BindingDirection.OneWay)]
		public string DocumentTitle
		{
			get { return _docTitle; }
			private set { if (!String.Equals(value, _docTitle)) { _docTitle = value; OnPropertyChanged("DocumentTitle"); } }
		}

		[Bindable(true, BindingDirection.OneWay)]
		public IDocumentPaginatorSource DocumentSource
		{
			get { return _docSource; }
			private set { if (!Object.ReferenceEquals(value, _docSource)) { _docSource = value; OnPropertyChanged("DocumentSource"); } }
		}

		#endregion /* Properties */



		#region Private Members Functions

		/// <summary>
		/// Walks the logical tree depth first; a Hyperlink's own children are not searched, and
		/// children that are not DependencyObjects, such as plain strings, are skipped.
		/// </summary>
		private void AddHyperlinkNavigationHandlers(DependencyObject depObject)
		{
			if (depObject == null)
			{
				throw new ArgumentNullException("depObject", "depObject is null");
			}

			Hyperlink hyperlink = null;

			foreach (var dependencyElement in LogicalTreeHelper.GetChildren(depObject).OfType<DependencyObject>())
			{
				if ((hyperlink = dependencyElement as Hyperlink) != null)
				{
					hyperlink.RequestNavigate += OnRequestNavigate;
				}
				else
				{
					AddHyperlinkNavigationHandlers(dependencyElement);
				}
			}
		}

		#endregion /* Private Members Functions */



		#region Event Handlers

		private void OnLoadDocument(NotificationMessage<FileInfo, Exception> message)
		{
			if (message.Data == null || message.Notification != Notifications.LoadDocument)
			{
				return;
			}

			// The document is built separately and published only after loading succeeds, so a
			// failed load never replaces what is shown.
			var flowDoc = new FlowDocument();
			var textRange = new TextRange(flowDoc.ContentStart, flowDoc.ContentEnd);
			try
			{
				/* We will only check the file extension and not actually the file content.
				 */
				string requestFormat = (message.Data.Extension.Equals(".rtf", StringComparison.OrdinalIgnoreCase)) ? DataFormats.Rtf : DataFormats.Text;

				using (var fs = File.OpenRead(message.Data.FullName))
				{
					textRange.Load(fs, requestFormat);
				}
			}
			catch (Exception ex)
			{
				/* Failed to load the requested file.
				 * Notify the sender about this.
				 */
				message.Complete(this, ex);

				return;
			}

			// Handlers are attached before DocumentSource is set, so links work as soon as the
			// document appears.
			AddHyperlinkNavigationHandlers(flowDoc);

			DocumentTitle = message.Data.Name;
			DocumentSource = flowDoc;
			
			message.Complete(this, null);
		}

		private static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Uri uri = e.Uri;
			if (uri != null && uri.IsAbsoluteUri &&
				(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
			{
				Process.Start(uri.AbsoluteUri);
			}
			// Set even for links that are not opened, so no other handler navigates inside the
			// reader.
			e.Handled = true;
		}

		#endregion /* Event Handlers */
	}
}

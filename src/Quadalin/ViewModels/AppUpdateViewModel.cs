using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.Models;

namespace Quadalin.ViewModels
{
    [Author("Jane Doe", Version = 1.0)]
    sealed class AppUpdateViewModel : ObservableObject, ICloseable
    {
        #region Private Fields

        private UpdatePackage _updateInformation;

        #endregion

        #region Events

        [field: NonSerialized]
        public event EventHandler<EventArgs> CloseRequest;

        #endregion

        #region Public Properties

        [Bindable(true)]
        public UpdatePackage UpdateInformation
        {
            get => _updateInformation;
            private set
            {
                // Skips the notification when the same package instance is assigned again.
                if (ReferenceEquals(value, _updateInformation))
                {
                    return;
                }

                _updateInformation = value;
                OnPropertyChanged(nameof(UpdateInformation));
            }
        }

        public RelayCommand<object> OkCommand { get; private set; }

        #endregion

        #region Constructors

        public AppUpdateViewModel()
        {
            OkCommand = new RelayCommand<object>(OkExecute);
            UpdateInformation = new UpdatePackage();
            // Subscribed before the download starts so content set by the download gets its
            // hyperlink handlers wired.
            UpdateInformation.PropertyChanged += UpdateInformation_Changed;
            BeginDownload();
        }

        #endregion

        #region Private Methods

        private void BeginDownload()
        {
            // No need to run the taks asynchronously from the MainWindow because 
            // this ViewModel will load only after the MainWindow has been rendered.
            // So we are not freezing the interface.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    // Runs on a thread-pool thread, so any property changes it raises reach
                    // UpdateInformation_Changed off the UI thread.
                    UpdateInformation.DownloadUpdateInfo();
                }
                catch (Exception ex)
                {
                    // The only way to display this exception is to simply throw it.
                    // Since we are on the Dispatcher thread (view layer), the 
                    // unhandled exception will caught by the global handler, and
                    // logged and reported to the user as normal.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { throw ex; }));
                }
            });
        }

        /// <summary>
        /// Adds a request navigate handler to every Hyperlink contained in the 
        /// given DependencyObject.
        /// </summary>
        /// <param name="depObject">
        ///     The DependencyObject contanining zero or more Hyperlink elements.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     The given object is null.
        /// </exception>
        private void AddHyperlinkNavigationHandlers(DependencyObject depObject)
        {
            if (depObject == null)
            {
                throw new ArgumentNullException(nameof(depObject), "depObject is null");
            }

            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(depObject).OfType<DependencyObject>())
            {
                Hyperlink hyperlink = child as Hyperlink;

                if (hyperlink != null)
                {
                    hyperlink.RequestNavigate += OnRequestNavigate;
                }
                else
                {
                    // Only non-hyperlink children are searched further; elements nested inside a
                    // Hyperlink are not visited.
                    AddHyperlinkNavigationHandlers(child);
                }
            }
        }

        private void OnCloseRequest(EventArgs e)
        {
            CloseRequest?.Invoke(this, e);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Recursively adds event handlers to every new hyperlink.
        /// </summary>
        private void UpdateInformation_Changed(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every property change of the package, not only Content, so a hyperlink
            // reached more than once gets OnRequestNavigate attached again.
            DependencyObject depObject = UpdateInformation.Content as DependencyObject;

            if (depObject != null)
            {
                AddHyperlinkNavigationHandlers(depObject);
            }
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Uri uri = e.Uri;

            // Only absolute http or https addresses are passed to Process.Start, so relative links
            // or other schemes are never launched.
            if (uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }

            // Marked handled in every case, including rejected links, so the dialog itself never
            // navigates.
            e.Handled = true;
        }

        private void OkExecute(object param)
        {
            // The view that listens to CloseRequest closes the dialog; with no subscriber this
            // does nothing.
            OnCloseRequest(EventArgs.Empty);
        }

        #endregion
    }
}

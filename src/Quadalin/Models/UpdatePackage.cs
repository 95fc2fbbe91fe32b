using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;

using Quadalin.Attributes;
using Quadalin.Common;

namespace Quadalin.Models
{
    [Author("John Doe", Version = 1.0)]
    public sealed class UpdatePackage : ObservableObject
    {
        private const string UpdateInfoContentKey = "UpdateInformationContent";

        private HttpClient client;
        private readonly object locker = new object();

        #region [Properties]

        [Bindable(false)]
        public Exception LastDownloadError { get; private set; }

        #endregion

        public UpdatePackage()
        {
        }

        #region [Public Methods]

        // Asynchronously downloads the info by sending an HTTP GET request to the web service and
        // waits for and processes the response. The task is executed on a ThreadPool thread.
        public void DownloadUpdateInfo()
        {
            // Concurrent requests are not supported yet.
            if (IsDownloading)
            {
                throw new InvalidOperationException("UpdatePackage does not support concurrent download requests.");
            }

            UpToDate = false;
            IsDownloading = true;

            // The app's main assembly has a reference to UpdatePackage. From Quadalin, we get the reference
            // of the main assembly (using reflection) in order to include information about the app which
            // we want UpdatePackage to support.
            System.Reflection.Assembly mainAssembly = System.Reflection.Assembly.GetEntryAssembly();
            object[] customAttrs = mainAssembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
            string productName = (customAttrs.Length != 0) ? ((System.Reflection.AssemblyProductAttribute)customAttrs[0]).Product : mainAssembly.GetName().Name;
            var version = mainAssembly.GetName().Version;

            productName = productName.Replace(" ", "").ToLower(); // URIs cannot contain whitespace

            // An absolute URI looks like this: http://host/path/resource?query1=val1
            // A relative URI looks like this: path/resource?query1=val1
            // A relative URI can be combined with a base URI to yield an absolute URI

            // Because HttpClient is being used below, if we don't wish to call InitiateHttpRequest with
            // a relative URI (e.g. for Version 3.6.1776 - 'hcs/3.6.1776'), it is required that BaseAddress
            // of HttpClient is set to an absolute URI
            // NOTE: An absolute URI when combined with a base URI (even if the base URI includes a path)
            // will always yield itself as the result and the base URI part excluded as is if a path was included in it
            try
            {
                // Send an asynchronous request to the web service
                InitiateHttpRequest(new Uri(productName + "/" + version, UriKind.Relative)).ContinueWith(DownloadUpdateInfoComplete);
            }
            catch (Exception exception)
            {
                LastDownloadError = exception;
                OnDownloadUpdateInfoCompleted(DependencyProperty.UnsetValue);
            }
        }

        #endregion

        #region [Private Methods]

        private Task<HttpResponseMessage> InitiateHttpRequest(Uri requestUri)
        {
            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }

            // The service's address is a setting, read at each request.
            client = new HttpClient() { BaseAddress = new Uri(Quadalin.Properties.Settings.Default.UpdateServiceUri, UriKind.Absolute) };

            // Clear all existing headers and add our preferred header
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));

            return client.GetAsync(requestUri);
        }

        private void DownloadUpdateInfoComplete(Task<HttpResponseMessage> httpTask)
        {
            // A request that times out is canceled and has no Exception.
            if(httpTask.Status != TaskStatus.RanToCompletion)
            {
                LastDownloadError = (httpTask.Exception != null) ? httpTask.Exception.InnerException : new TaskCanceledException(httpTask);
                OnDownloadUpdateInfoCompleted(DependencyProperty.UnsetValue);
            }
            else
            {
                HttpResponseMessage httpResponse = httpTask.Result;

                if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    // NOTE: Don't check anything else except the response status code
                    UpToDate = true;
                    OnDownloadUpdateInfoCompleted(null);
                }
                else if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    httpResponse.Content.ReadAsStringAsync().ContinueWith((t) =>
                    {
                        // Obtain the update information contained inside the returned XAML markup
                        object content;
                        try
                        {
                            content = ExtractUpdateInformationContent(t.Result);
                        }
                        catch (Exception exception)
                        {
                            // An empty body, malformed XML or markup that does not parse ends the
                            // download with its error.
                            LastDownloadError = (exception is AggregateException) ? exception.InnerException : exception;
                            OnDownloadUpdateInfoCompleted(DependencyProperty.UnsetValue);
                            return;
                        }

                        // The Dispatcher here represents the main UI window dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                if (content != null)
                                {
                                    OnDownloadUpdateInfoCompleted(content);
                                }
                                else
                                {
                                    LastDownloadError = new InvalidDataException("Could not retrieve the update information content from the downloaded XAML markup.");
                                    OnDownloadUpdateInfoCompleted(DependencyProperty.UnsetValue);
                                }
                            }
                        ));
                    });
                }
                else
                {
                    LastDownloadError = new HttpRequestException(string.Format("The update service answered {0} ({1}).", (int)httpResponse.StatusCode, httpResponse.ReasonPhrase));
                    OnDownloadUpdateInfoCompleted(DependencyProperty.UnsetValue);
                }
            }
        }

        private void OnDownloadUpdateInfoCompleted(object content)
        {
            DisposeClient();
            Content = content;
            IsDownloading = false;
        }

        private void DisposeClient()
        {
            lock (locker)
            {
                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }
            }
        }

        private static object ExtractUpdateInformationContent(string xmlText)
        {
            if(string.IsNullOrEmpty(xmlText))
            {
                throw new ArgumentNullException("xmlText", "xmlText is null or empty.");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(UpdateDTO));
            UpdateDTO dto;

            using (TextReader tr = new StringReader(xmlText))
            {
                dto = (UpdateDTO)serializer.Deserialize(tr);
            }

            object content = null;

            if (!string.IsNullOrEmpty(dto.Description))
            {
                // Invoke, unlike BeginInvoke, hands a parse error back to this thread.
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                        {
                            ResourceDictionary rs = XamlReader.Parse(dto.Description) as ResourceDictionary;
                            if (rs != null && rs.Contains(UpdateInfoContentKey))
                            {
                                content = rs[UpdateInfoContentKey];
                            }
                        }
                ));
            }

            return content;
        }

        #endregion

        #region [Bindable Properties]

        [Bindable(true, BindingDirection.OneWay)]
        public object Content
        {
            get { return _content; }
            private set
            {
                if (value != _content)
                {
                    _content = value;
                    OnPropertyChanged("Content");
                }
            }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public bool IsDownloading
        {
            get { return _isDownloading; }
            private set
            {
                if (value != _isDownloading)
                {
                    _isDownloading = value;
                    OnPropertyChanged("IsDownloading");
                }
            }
        }

        [Bindable(true, BindingDirection.OneWay)]
        public bool UpToDate
        {
            get { return _upToDate; }
            private set
            {
                if (value != _upToDate)
                {
                    _upToDate = value;
                    OnPropertyChanged("UpToDate");
                }
            }
        }

        #endregion

        protected override string GetValidationError(string propertyName)
        {
            string error = base.GetValidationError(propertyName);

            if (propertyName == "Content")
            {
                error = LastDownloadError?.Message;
            }

            return error;
        }

        #region Data

        private object _content;
        private bool _isDownloading;
        private bool _upToDate;

        #endregion
    }
}

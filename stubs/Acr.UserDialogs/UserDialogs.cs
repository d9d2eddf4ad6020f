// Stand-in for the Acr.UserDialogs package (NuGet does not serve it here): only the loading overlay
// that the pages call. It draws nothing; the overlay is state that the phone stand-in
// (stubs/DalnoviaHost) reads and prints.
using System;

namespace Acr.UserDialogs
{
    /// <summary>
    /// How the overlay masks the page behind it.
    /// </summary>
    public enum MaskType
    {
        Black
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// The title of the overlay on show, or null when none is.
        /// </summary>
        public string LoadingTitle { get; private set; }

        /// <summary>
        /// Shows the loading overlay (when show is true) until the returned object is disposed.
        /// </summary>
        public IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var loading = new LoadingOverlay(this, LoadingTitle);
            if (show)
                LoadingTitle = title ?? "";
            return loading;
        }

        class LoadingOverlay : IDisposable
        {
            readonly UserDialogs owner;
            readonly string previousTitle;
            bool disposed;

            public LoadingOverlay(UserDialogs owner, string previousTitle)
            {
                this.owner = owner;
                this.previousTitle = previousTitle;
            }

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                owner.LoadingTitle = previousTitle;
            }
        }
    }
}

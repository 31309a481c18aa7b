/*
 * Carries the Download whose status changed to StatusChanged handlers, as a read-only reference
 * fixed when constructed.
 */
using System;

namespace IPlayerDownloader
{
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(Download download)
        {
            _download = download;
        }
        private Download _download;
        public Download Download
        {
            get { return _download; }
        }
    }
}

/*
 * Represents one program to download and fills in its details from an online playlist as soon as
 * it is constructed. The constructor calls GetOnlineInfo, which fetches the playlist XML over
 * HTTP, reads the title, summary, links and first item duration through namespaced XPath, and then
 * sets Status. Every assignment to Status raises StatusChanged with the instance itself.
 * CalculateProgramIdFromUrl is a static helper that extracts the id from an episode page URL for
 * callers to pass to the constructor.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

namespace IPlayerDownloader
{
    /// <summary>
    /// Within Download, only None (after a successful lookup), NotAvailable (playlist missing or
    /// empty) and Paused (from Pause) are ever assigned.
    /// </summary>
    public enum DownloadStatus
    {
        None = 0,
        Starting,
        Resuming,
        Dowloading,
        Paused,
        Stopping,
        Complete,
        Failed,
        NotAvailable
    }

    public class Download
    {
        public event EventHandler<DownloadEventArgs> StatusChanged;

        /// <summary>
        /// Raising goes through this protected virtual method so derived types can override it; the
        /// null check skips the call when no handler is attached.
        /// </summary>
        protected virtual void OnStatusChanged(DownloadEventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(this, e);
        }

        private string _programId;
        public string ProgramId 
        {
            get { return _programId; }
            set { _programId = value; }
        }

        public string _title;
        public string Title 
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _summary;
        public string Summary 
        {
            get { return _summary; }
            set { _summary = value; }
        }

        private DownloadStatus _status;
        public DownloadStatus Status 
        {
            get { return _status; }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                _status = value;
                OnStatusChanged(new DownloadEventArgs(this));
            }
        }

        private string _url;
        public string Url 
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// A length is stored as an offset from midnight on 1 January 1900, so only the time-of-day
        /// part carries meaning.
        /// </summary>
        private DateTime _duration;
        public DateTime Duration 
        {
            get { return _duration; }
            set { _duration = value; }
        }

        private string _imageUrl;
        public string ImageUrl
        {
            get { return _imageUrl; }
            set { _imageUrl = value; }
        }

        private double _progress;
        public double Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        private int _retryCount;
        public int RetryCount
        {
            get { return _retryCount; }
            set { _retryCount = value; }
        }

        /// <summary>
        /// The constructor blocks on a network request; if the playlist cannot be fetched, Title,
        /// Summary, Url, ImageUrl and Duration keep their default values.
        /// </summary>
        public Download(string programId)
        {
            ProgramId = programId;
            GetOnlineInfo();
        }

        private void GetOnlineInfo()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading the XML does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // Each XPath query uses the pl prefix; without this mapping, the namespaced playlist
            // elements would not match.
            ns.AddNamespace("pl", "http://bbc.co.uk/2008/emp/playlist");

            string xml = GetPlaylistInfo(this.ProgramId);

            if (xml != null)
            {
                doc.LoadXml(GetPlaylistInfo(this.ProgramId));
            }
            else
            {
                Status = DownloadStatus.NotAvailable;
                return;
            }

            this.Title = doc.SelectSingleNode("//pl:playlist/pl:title", ns).InnerText;
            this.Summary = doc.SelectSingleNode("//pl:playlist/pl:summary", ns).InnerText;
			// Url comes from the link whose rel is alternate, and ImageUrl comes from the link
			// whose rel is holding.
			this.Url = doc.SelectSingleNode("//pl:playlist/pl:link[@rel='alternate']/@href", ns).InnerText;
            this.ImageUrl = doc.SelectSingleNode("//pl:playlist/pl:link[@rel='holding']/@href", ns).InnerText;
			
            // Exactly one noItems element marks the playlist as having nothing to download;
            // otherwise the first item's duration attribute is read.
            if (doc.SelectNodes("//pl:playlist/pl:noItems", ns).Count != 1)
            {
                string durationInSeconds = doc.SelectSingleNode("//pl:playlist/pl:item/@duration", ns).InnerText;
                Duration = GetDateTimeFromDurationInSeconds(durationInSeconds);
                Status = DownloadStatus.None;
            }
            else
            {
                Status = DownloadStatus.NotAvailable;
            }
        }

        /// <summary>
        /// Sends a GET request for the program's playlist and reads the body as UTF-8; any
        /// WebException, including a 404, yields null, while other exceptions propagate.
        /// </summary>
        private string GetPlaylistInfo(string programId)
        {
            string playlistUrl = "http://www.bbc.co.uk/iplayer/playlist/" + programId;
            HttpWebRequest wr = (HttpWebRequest) WebRequest.Create(playlistUrl);
            wr.Method = "GET";
            try
            {
                WebResponse result = wr.GetResponse();
                StreamReader responseReader = new StreamReader(result.GetResponseStream(), Encoding.UTF8);
                string content = responseReader.ReadToEnd();
                responseReader.Close();
                result.Close();
                return content;
            }
            catch (WebException wex)
            {
                if (wex.Message == "The remote server returned an error: (404) Not Found.")
                    return null;

                return null;
            }   
        }

        private DateTime GetDateTimeFromDurationInSeconds(string duration)
        {
            int seconds = 0;
            // On a failed parse TryParse sets seconds to 0, so text such as "1800.5" gives
            // midnight; "1800" gives 00:30:00.
            int.TryParse(duration, out seconds);
            DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(seconds);
            return dt;
        }

        /// <summary>
        /// Given the episode URL prefix followed by xyz/Some_Title, this returns xyz; with no slash
        /// after the id it returns the rest of the URL, and any other URL gives an empty string.
        /// </summary>
        public static string CalculateProgramIdFromUrl(string url)
        {
            string episodeUrl = "http://www.bbc.co.uk/iplayer/episode/";
            string programId = url.Replace(episodeUrl, string.Empty);
            if (url.StartsWith(episodeUrl) && programId.Contains("/"))
                programId = programId.Substring(0, programId.IndexOf("/"));
            else if (!url.StartsWith(episodeUrl))
                programId = string.Empty;

            return programId;
        }

        public void Pause()
        {
            // This only changes Status, which raises StatusChanged; nothing else in this class
            // reacts to it.
            Status = DownloadStatus.Paused;
        }

    }
}

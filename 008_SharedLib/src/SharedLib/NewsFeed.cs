/*
 * A serializable news item whose stored fields are Data, Title, Url and three dates. Uri,
 * IsSyndicationSource and IsMedia are read-only values derived from Url and Data on each read, and
 * they are not data members.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SharedLib
{
	using System.Text.RegularExpressions;

    [DataContract]
    [Serializable]
    public class NewsFeed : ItemObject, INewsFeed
    {
        /// <summary>
        /// The pattern is not anchored, so it matches anywhere in Url; its group captures the
        /// letters, digits, hyphens and underscores after the matched path, though IsMedia only
        /// asks whether it matches.
        /// </summary>
        private static Regex mediaRegEx = new Regex(@"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)", RegexOptions.None);

        public NewsFeed() 
        {
        }
       
        #region INewsFeed Members

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Null when Url is null or cannot form a relative or absolute Uri, since TryCreate leaves
        /// checkUri null on failure; it is rebuilt on every read.
        /// </summary>
        public Uri Uri
        {
            get
            {
                Uri checkUri = null;
                Uri.TryCreate(Url, UriKind.RelativeOrAbsolute, out checkUri);
                return checkUri;
            }
        }

        [DataMember]
        public string Url { get; set; }

		public bool IsSyndicationSource
		{
			get
			{
				// True only for this exact configuration text; any extra whitespace or other
				// difference gives false.
				return Data != null && Data == "<cfg><type>syndication</type></cfg>";
			}
		}
        
        public bool IsMedia
        {
            get
            {
                // Null, empty or whitespace-only Url gives false before the pattern is tried.
                return !string.IsNullOrWhiteSpace(Url) && mediaRegEx.IsMatch(Url);
            }
        }
        #endregion
    }
}

namespace Dravevio.Tools.Common.Localization
{
    using System;
    using System.Windows.Data;
    using System.Xml;

    /// <summary>
    /// Provides an xml data based on xaml file
    /// </summary>
    public class XmlLocalizationProvider : XmlDataProvider
    {
        /// <summary>
        /// Gets the resource address
        /// </summary>
        private readonly string _fileName;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlLocalizationProvider"/> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public XmlLocalizationProvider(string fileName)
        {
            this.IsAsynchronous = false;
            this.IsInitialLoadEnabled = true;
            this._fileName = fileName;
        }

        /// <summary>
        /// Gets the translation.
        /// </summary>
        /// <param name="xpath">The xpath.</param>
        /// <returns>Returns the translated value for the given xpath.</returns>
        public virtual string GetTranslation(string xpath)
        {
            // Normalize xpathkey
            string keyXpath = xpath.Replace(@"\s{2,}", "\\");
            // A missing key yields this marker, e.g. "A/B" gives "$$$A/B$$$". GetNoValuePattern
            // builds the same string, so both must change together.
            string noValueText = string.Format("$$${0}$$$", keyXpath);
            XmlElement rootElement = this.Document.DocumentElement;

            if (rootElement != null)
            {
                // The path is absolute from the document root, so the root element must be named
                // "xml" for any key to match.
                XmlNodeList nodes = rootElement.SelectNodes("/xml/" + keyXpath);

                if (nodes != null)
                {
                    // Only a unique match is translated. Zero matches fall through to the marker,
                    // and more than one throws.
                    if (nodes.Count == 1)
                    {
                        return nodes[0].InnerText;
                    }

                    if (nodes.Count > 1)
                    {
                       throw new InvalidOperationException(string.Format("The key: '{0}' retrieved more than one xml node within the decendants of '{1}'. Please change XQUERY to get only one node.", keyXpath, this.Source));
                    }
                }
            }

            return noValueText;
        }

        /// <summary>
        /// Gets the translation.
        /// </summary>
        /// <param name="usercontrol">The user control.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>Gets the translation for the given control</returns>
        public string GetTranslation(object usercontrol, string entry)
        {
            // The key is prefixed with the namespace of the control's type, e.g. namespace "A.B"
            // and entry "Title" give "A.B/Title".
            return this.GetTranslation(usercontrol.GetType().Namespace + "/" + entry);
        }

        /// <summary>
        /// Gets the pattern shown when no value exists for the entry.
        /// </summary>
        /// <param name="usercontrol">The usercontrol.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>Gets the no-value pattern for the given control</returns>
        public string GetNoValuePattern(object usercontrol, string entry)
        {
            // This must mirror GetTranslation's key and marker formatting, so a caller can compare
            // a result against it.
            string entryXpath = (usercontrol.GetType().Namespace + "/" + entry).Replace(@"\s{2,}", "\\");

            return string.Format("$$${0}$$$", entryXpath);
        }

        /// <summary>
        /// Gets the document property: used when changing the source within a localization provider.
        /// </summary>
        private new XmlDocument Document
        {
            get
            {
                // The file is loaded lazily, once. After a failed load the empty document stays
                // set and is never reloaded, so every lookup returns the marker.
                if (base.Document == null)
                {
                    // initialize document
                    base.Document = new XmlDocument();

                    // load requested document
                    try
                    {
                        base.Document.Load(this._fileName);

                        // This runs only after a successful load and never replaces an existing
                        // Source. It is what the duplicate-key error message reports.
                        if (this.Source == null)
                        {
                            this.Source = new Uri(this._fileName, UriKind.Absolute);
                        }
                    }
                    catch (Exception)
                    {
                        // Do not throw an exception. This will otherwise reveal the path of the endfile
                    }
                }

                return base.Document;
            }
        }
    }
}

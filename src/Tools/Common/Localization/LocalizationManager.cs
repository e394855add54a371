namespace Dravevio.Tools.Common.Localization
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Core.Utils;

    /// <summary>
    /// Manages localization files read from the files.
    /// </summary>
    public class LocalizationManager
    {
        #region Fields

        /// <summary>
        /// Order matters: files for the current language come first and the en-US file is added
        /// last, so it only answers keys the others lack.
        /// </summary>
        private List<XmlLocalizationProvider> _localizationProviders;

        #endregion

        #region EventHandlers

        #region LanguageChangedEvent
        private static LocalizationManager _localizationManager;
        private static string _language;
        private static string _languageSourceDirectory;
        private static System.EventHandler _languageChanged;

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationManager"/> class.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="workingDirectory">The working directory.</param>
        private LocalizationManager(string language, string workingDirectory)
        {
            // This writes the shared static language, so later Instance creation and
            // UpdateLanguageSourceDirectory reuse it.
            _language = language;
            this._localizationProviders = new List<XmlLocalizationProvider>();

            string defaultFilePath = Path.Combine(workingDirectory, string.Format("Localization.en-US.xml", _language));
            // A missing directory leaves only the default file. "ZH-CN" uses the pattern
            // "*ZH-CN.xml", which matches for example "Localization.ZH-CN.xml".
            var filePaths = Directory.Exists(workingDirectory)
                                ? Directory.GetFiles(workingDirectory, string.Format("*{0}.xml", _language)).ToList()
                                : new List<string>();
            filePaths.Add(defaultFilePath);

            foreach (var path in filePaths)
            {
                this._localizationProviders.Add(new XmlLocalizationProvider(path));
            }

            // Each new manager replaces the one the indexer reads. Lookups are therefore answered
            // by the last manager constructed, whichever instance is indexed.
            InstanceContainer.Localization = this;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the localized text corresponding to passed <paramref name="control"/> and <paramref name="key"/>.
        /// </summary>
        /// <value>
        /// The translation.
        /// </value>
        public string this[object control, string key]
        {
            get
            {
                if (InstanceContainer.Localization != null)
                {
                    return InstanceContainer.Localization.GetTranslation(control, key);
                }

                // This returns an empty string while no manager has been constructed.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the localized text corresponding to passed <paramref name="key"/>.
        /// </summary>
        /// <value>
        /// The translation.
        /// </value>
        public string this[string key]
        {
            get
            {
                // The manager itself stands in for the control.
                return this[this, key];
            }
        }

        /// <summary>
        /// Gets the singleton instance of <see cref="LocalizationManager"/> object.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static LocalizationManager Instance
        {
            get
            {
                // Created lazily on first access, with language "ZH-CN" and the default or
                // configured directory.
                return _localizationManager ?? (_localizationManager = new LocalizationManager("ZH-CN", LanguageFilesSourceDirectory));
            }
        }

        #region LanguageChangedEvent

        public static event System.EventHandler LanguageChangedEvent
        {
            add
            {
                // This is a lock-free add. Combine builds a new delegate, and CompareExchange
                // stores it only if the field still holds the delegate read. Otherwise it retries
                // with the newer value, so concurrent subscriptions are not lost.
                System.EventHandler handler = _languageChanged;
                System.EventHandler expectedHandler;
                do
                {
                    expectedHandler = handler;
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref _languageChanged, (System.EventHandler)System.Delegate.Combine(handler, value), handler);
                }
                while ((object)expectedHandler != (object)handler);
            }
            remove
            {
                // Same retry loop as add, using Remove.
                System.EventHandler handler = _languageChanged;
                System.EventHandler expectedHandler;
                do
                {
                    expectedHandler = handler;
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref _languageChanged, (System.EventHandler)System.Delegate.Remove(handler, value), handler);
                }
                while ((object)expectedHandler != (object)handler);
            }
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Initializes static members of the <see cref="LocalizationManager"/> class.
        /// </summary>
        static LocalizationManager()
        {
            _language = "ZH-CN";
            _languageSourceDirectory = string.Empty;
        }

        /// <summary>
        /// Gets the translation of the first language file that holds the <paramref name="key"/>.
        /// </summary>
        /// <param name="control">The control whose namespace the key is looked up under.</param>
        /// <param name="key">The key.</param>
        /// <returns>The translation, or the no-value pattern when no language file holds the key.</returns>
        private string GetTranslation(object control, string key)
        {
            string noValuePattern = string.Empty;

            // At least one provider always exists, because the en-US path is added
            // unconditionally.
            foreach (var provider in this._localizationProviders)
            {
                noValuePattern = provider.GetNoValuePattern(control, key);
                string translation = provider.GetTranslation(control, key);

                // Each provider's result is compared with that provider's own no-value pattern.
                // The first real translation wins.
                if (translation != noValuePattern)
                {
                    return translation;
                }
            }

            // When no file holds the key, the last provider's no-value pattern is returned.
            return noValuePattern;
        }

        #region LanguageChangedEvent
        /// <summary>
        /// Sets the directory the language files are read from and reloads them.
        /// </summary>
        /// <param name="path">The language files directory.</param>
        public static void UpdateLanguageSourceDirectory(string path)
        {
            // Order matters: the directory is stored, then the manager is rebuilt, then the event
            // is raised. Handlers then read translations from the new manager.
            _languageSourceDirectory = path;
            _localizationManager = new LocalizationManager(_language, _languageSourceDirectory);

            // Copying the delegate first means a concurrent unsubscribe cannot null it between the
            // check and the call.
            System.EventHandler handler = _languageChanged;
            if (null != handler)
            {
                handler(_localizationManager, System.EventArgs.Empty);
            }

        }

        public static void UpdateLanguage(string language)
        {
            // The current directory is kept; the new language is written to the static field by
            // the constructor.
            _localizationManager = new LocalizationManager(language, LanguageFilesSourceDirectory);

            System.EventHandler handler = _languageChanged;
            if (null != handler)
            {
                handler(_localizationManager, System.EventArgs.Empty);
            }

        }
        /// <summary>
        /// Gets/Sets the local LanguageSourceDirectory.
        /// </summary>
        /// <value>
        /// The LanguageSourceDirectory.
        /// </value>
        public static string LanguageFilesSourceDirectory
        {
            get
            {
                // A null or empty path falls back to "LanguageFiles" beside this assembly's file.
                // Setting an empty path through UpdateLanguageSourceDirectory therefore restores
                // the default.
                if (string.IsNullOrEmpty(_languageSourceDirectory))
                {
                    _languageSourceDirectory = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName + @"\LanguageFiles";
                }

                return _languageSourceDirectory;
            }
        }

        #endregion
        #endregion
    }
}

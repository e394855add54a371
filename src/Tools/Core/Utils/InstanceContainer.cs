namespace Dravevio.Tools.Core.Utils
{
    using Dravevio.Tools.Common.Localization;

    /// <summary>
    /// Holds the instances in force.
    /// </summary>
    internal static class InstanceContainer
    {
        /// <summary>
        /// Gets or sets the localization manager in force.
        /// </summary>
        public static LocalizationManager Localization { get; set; }
    }
}

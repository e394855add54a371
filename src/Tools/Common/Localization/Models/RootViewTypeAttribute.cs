namespace Dravevio.Tools.Common.Localization.Models
{
    using System;

    /// <summary>
    /// Names the view whose namespace the localization keys are looked up under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class RootViewTypeAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RootViewTypeAttribute"/> class.
        /// </summary>
        /// <param name="rootViewType">The root view type.</param>
        public RootViewTypeAttribute(Type rootViewType)
        {
            // Applied to an assembly. When several loaded assemblies carry it, only the first one
            // found is used.
            this.RootViewType = rootViewType;
        }

        /// <summary>
        /// Gets the root view type.
        /// </summary>
        public Type RootViewType { get; private set; }
    }
}

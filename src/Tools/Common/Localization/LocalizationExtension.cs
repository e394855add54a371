namespace Dravevio.Tools.Common.Localization
{
    using System;
    using System.Windows;
    using System.Windows.Markup;
    using Dravevio.Tools.Common.Localization.Models;

    /// <summary>
    /// Localization-MarkupExtension
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    [ContentProperty("Key")]
    public class LocalizationExtension : UpdatableMarkupExtension
    {
        /// <summary>
        /// Gets or sets key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Provides the specific value.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>The actual value.</returns>
        protected override object ProvideValueInternal(IServiceProvider serviceProvider)
        {
            // A missing key fails here, before any handler is added to the static language event.
            if (string.IsNullOrEmpty(Key))
            {
                throw new ArgumentException("MarkupExtension 'Key' is not set.");
            }

            // Without an IProvideValueTarget there is no target to update later, so a marker is
            // returned and no subscription is made. For Key "Title" the result is "$$$Title$$$".
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            if (target == null)
            {
                return string.Format("$$${0}$$$", Key);
            }

            // Removing before adding keeps the handler subscribed at most once when ProvideValue
            // runs again on the same instance. Removing a handler that is not subscribed changes
            // nothing.
            LocalizationManager.LanguageChangedEvent -= this.LocalizationManagerOnLanguageChanged;
            LocalizationManager.LanguageChangedEvent += this.LocalizationManagerOnLanguageChanged;

            return this.GetValue(target.TargetObject);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="o">The targetObject</param>
        /// <returns>The resulting value.</returns>
        private object GetValue(object o)
        {
            // Keys for a FrameworkElement are looked up under its nearest ancestor of the root
            // view type, or under its topmost parent. Any other target is used as it is.
            var element = o as FrameworkElement;
            if (element != null)
            {
                var root = this.GetTypedParent(element, this.FindRootType());
                return LocalizationManager.Instance[root, this.Key];
            }

            return LocalizationManager.Instance[o, this.Key];
        }

        /// <summary>
        /// Gets the parent of the given type. Useful if retrieving a translated value when the FrameworkElements
        /// InitializeComponents() hasn't finished yet.
        /// </summary>
        /// <param name="o">The current parent.</param>
        /// <param name="parentType">The parent type.</param>
        /// <returns>Returns the parent of the given type, the topmost parent or null.</returns>
        private FrameworkElement GetTypedParent(FrameworkElement o, Type parentType)
        {
            if (o == null)
            {
                return null;
            }

            var parent = (o.Parent as FrameworkElement);

            // With no FrameworkElement parent, this element is the topmost one and becomes the
            // fallback. The type match is exact, so a subclass of parentType does not stop the
            // climb. A null parentType never matches, so the topmost parent is returned.
            if (parent == null)
            {
                return o;
            }

            if (parent.GetType() == parentType)
            {
                return parent;
            }

            return this.GetTypedParent(parent, parentType);
        }

        /// <summary>
        /// Finds root type.
        /// </summary>
        /// <returns>Root type.</returns>
        private Type FindRootType()
        {
            RootViewTypeAttribute attribute;
            // The first loaded assembly that carries the attribute wins, following GetAssemblies
            // order. With none, null is returned and lookups fall back to the topmost parent.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                object[] objAttributes = asm.GetCustomAttributes(typeof(RootViewTypeAttribute), false);
                if (objAttributes.Length > 0)
                {
                    attribute = (RootViewTypeAttribute)objAttributes[0];
                    return (attribute.RootViewType);
                }
            }

            return null;
        }

        /// <summary>
        /// Fires the event when something has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void LocalizationManagerOnLanguageChanged(object sender, EventArgs e)
        {
            var targetObject = this.TargetObject as DependencyObject;

            // When the target is gone or its dispatcher thread is ending, the handler unsubscribes
            // itself. Until then, the static event keeps this extension and its target reachable.
            if (targetObject == null || targetObject.Dispatcher == null || targetObject.Dispatcher.Thread == null || targetObject.Dispatcher.HasShutdownStarted || targetObject.Dispatcher.HasShutdownFinished || !targetObject.Dispatcher.Thread.IsAlive)
            {
                LocalizationManager.LanguageChangedEvent -= this.LocalizationManagerOnLanguageChanged;
            }
            else
            {
                this.UpdateValue(this.GetValue(this.TargetObject));
            }
        }
    }
}

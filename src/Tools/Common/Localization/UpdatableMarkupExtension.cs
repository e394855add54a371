namespace Dravevio.Tools.Common.Localization
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Markup;

    /// <summary>
    /// Markup extension that keeps its target, so that its value can be set there again.
    /// </summary>
    public abstract class UpdatableMarkupExtension : MarkupExtension
    {
        #region Properties

        /// <summary>
        /// Gets the object the value was provided to.
        /// </summary>
        protected object TargetObject { get; private set; }

        /// <summary>
        /// Gets the property the value was provided to.
        /// </summary>
        protected object TargetProperty { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the target object and property, then provides the value.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>The actual value.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The target is stored before ProvideValueInternal runs, so the derived class can use
            // it now and on later updates. Without the service, earlier values are kept.
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            if (target != null)
            {
                this.TargetObject = target.TargetObject;
                this.TargetProperty = target.TargetProperty;
            }

            return this.ProvideValueInternal(serviceProvider);
        }

        /// <summary>
        /// Sets the value on the kept target again.
        /// </summary>
        /// <param name="value">The value.</param>
        protected void UpdateValue(object value)
        {
            var targetObject = this.TargetObject as DependencyObject;
            var dependencyProperty = this.TargetProperty as DependencyProperty;

            // Dependency properties are set through the target's dispatcher, because updates may
            // be raised from another thread. Invoke waits until the value is set.
            if (targetObject != null && dependencyProperty != null)
            {
                targetObject.Dispatcher.Invoke(() => targetObject.SetValue(dependencyProperty, value));
            }
            else if (this.TargetProperty is PropertyInfo)
            {
                ((PropertyInfo)this.TargetProperty).SetValue(this.TargetObject, value, null);
            }
        }

        /// <summary>
        /// Provides the specific value.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>The actual value.</returns>
        protected abstract object ProvideValueInternal(IServiceProvider serviceProvider);

        #endregion
    }
}

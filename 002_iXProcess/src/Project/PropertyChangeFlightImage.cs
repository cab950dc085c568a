using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.Models.ImageModel;

namespace iXProcess.Project
{
    /// <summary>
    /// FlightImage subclass that implements Caliburn.Micro's change notification itself, since it
    /// cannot also derive from PropertyChangedBase.
    /// </summary>
    class PropertyChangeFlightImage : FlightImage, Caliburn.Micro.INotifyPropertyChangedEx

    {
        public PropertyChangeFlightImage(Position triggerPosition, string previewFilePath, string rawFilePath, int lineNumber, int numberInLine, ulong imageID, CameraConfiguration configuration) : base(triggerPosition, previewFilePath, rawFilePath, lineNumber, numberInLine, imageID, configuration)
        {
            // Notifications are on from construction; set IsNotifying false to silence updates
            // during bulk changes.
            IsNotifying = true;
        }

        /// <summary>
        /// An empty property name tells WPF bindings that every property on this object has
        /// changed.
        /// </summary>
        public virtual void Refresh() => NotifyOfPropertyChange(string.Empty);

        public virtual void NotifyOfPropertyChange([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            // Nothing is raised while notifications are off or no one is subscribed, so no UI
            // dispatch is queued needlessly.
            if (!this.IsNotifying || PropertyChanged == null)
                return;
            // When the platform asks for it, the event is marshalled to the UI thread so bindings
            // may be updated from worker threads.
            if (PlatformProvider.Current.PropertyChangeNotificationsOnUIThread)
                this.OnUIThread((Action)(() => this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName))));
            else
                this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Takes the name from a lambda such as () =&gt; Prop, so renames are checked by the
        /// compiler.
        /// </summary>
        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property) => this.NotifyOfPropertyChange(Caliburn.Micro.ExpressionExtensions.GetMemberInfo(property).Name);


        /// <summary>
        /// Raised whenever a public property's value is changed.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event directly.
        /// </summary>
        /// <param name="e">The event data.</param>
        [EditorBrowsable( EditorBrowsableState.Never )]
        protected void OnPropertyChanged( PropertyChangedEventArgs e ) {
            // Copying to a local keeps a handler removed on another thread from causing a null
            // call between the check and the invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler( this, e );
        }

        /// <summary>
        /// Executes the action on the UI thread.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        protected virtual void OnUIThread(System.Action action) {
            Execute.OnUIThread(action);
        }

        /// <summary>
        /// Sets a property's value and raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <typeparam name="T">The type of the property being set.</typeparam>
        /// <param name="oldValue">The old property value to set.</param>
        /// <param name="newValue">The new property value.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>Whether or not the value has changed.</returns>
        public virtual bool Set<T>(ref T oldValue, T newValue, [CallerMemberName] string? propertyName = null) {
            // An equal value neither writes nor notifies, and false is returned so callers can
            // skip dependent work.
            if(EqualityComparer<T>.Default.Equals(oldValue, newValue))
                return false;

            oldValue = newValue;
            // A null name becomes empty, which refreshes every binding.
            this.NotifyOfPropertyChange(propertyName ?? string.Empty);
            return true;
        }
        public virtual bool IsNotifying { get; set; }
    }
}

/*
 * Base for bindable objects, where derived classes call OnPropertyChanged after a property changes
 * so that PropertyChanged subscribers learn which one.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace SetupBootstrapper
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Conditional on DEBUG, so calls to it are dropped from other builds.
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
        }

        protected PropertyNotifyBase()
        {
        }

        #endregion INotifyPropertyChanged Members

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps a subscriber that leaves between the null check and the
            // call from causing a null invocation.
            var handler = PropertyChanged;
            if (null != handler)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
    }
}

// Stand-in for the Seldavex MVVM helpers: a plain replacement with the members the back end uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Seldavex.MvvmTools.Collections.Interfaces
{
    public interface IObservableCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}

namespace Seldavex.MvvmTools.Collections
{
    interface ISuppressNotifications
    {
        bool SuppressNotifications { set; }
    }

    public class AsyncObservableCollection<T> : ObservableCollection<T>, IObservableCollection<T>, ISuppressNotifications
    {
        bool m_suppress;

        /// <summary>
        /// While set, collection changes are held back; clearing it raises one Reset.
        /// </summary>
        bool ISuppressNotifications.SuppressNotifications
        {
            set
            {
                m_suppress = value;
                if (!value)
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!m_suppress)
                base.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// Holds back the collection's change notifications until disposed, then raises one Reset.
    /// </summary>
    public class SuppressCollectionNotifications : IDisposable
    {
        readonly ISuppressNotifications m_collection;

        public SuppressCollectionNotifications(INotifyCollectionChanged collection, bool suppress)
        {
            m_collection = suppress ? collection as ISuppressNotifications : null;
            if (m_collection != null)
                m_collection.SuppressNotifications = true;
        }

        public void Dispose()
        {
            if (m_collection != null)
                m_collection.SuppressNotifications = false;
        }
    }
}

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class PropertyChangeHelper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

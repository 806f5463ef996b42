/*
 * A BindingList that captures the SynchronizationContext current when it is constructed and raises
 * AddingNew and ListChanged through it, so handlers run on that thread even when other threads
 * change the list. Without a context, events are raised directly.
 */
using System.ComponentModel;
using System.Threading;

namespace GarvoLia
{
    public class ThreadedBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// Read in the constructor, so the list must be created on the thread that should get its
        /// events.
        /// </summary>
        SynchronizationContext ctx = SynchronizationContext.Current;

        protected override void OnAddingNew(AddingNewEventArgs e)
        {
            if (ctx == null) BaseAddingNew(e);
            else ctx.Send(delegate { BaseAddingNew(e); }, null);
        }

        void BaseAddingNew(AddingNewEventArgs e) { base.OnAddingNew(e); }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (ctx == null) BaseListChanged(e);
            // errors from the DEV thread propagate back to the DEV thread - otherwise, they die
            // in space (not helpful)
            else if(e.ListChangedType == ListChangedType.ItemChanged) ctx.Post(delegate { BaseListChanged(e); }, null);
            else ctx.Send(delegate { BaseListChanged(e); }, null);
        }

        void BaseListChanged(ListChangedEventArgs e) { base.OnListChanged(e); }
    }
}

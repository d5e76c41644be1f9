/*
 * Keeps a list of event subscriptions made through reflection, so they can be removed, paused and
 * restored together by target object and event name. Each entry subscribes its handler as soon as
 * it is built. Pausing removes the handler from the event and resuming adds it back, with a flag
 * that stops either step from repeating. Removing an entry or disposing the manager unsubscribes
 * any handler that is still active and drops the entry from the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace FenriNor.Forms
{
    public class EventManager : IDisposable
    {
        #region Class EventAttachment
        /// <summary>
        /// Ties one handler to one event on one target; m_isSuspended records whether the handler
        /// is currently off the event, so Suspend, Resume and Dispose know whether the event still
        /// holds it.
        /// </summary>
        private class EventAttachment : IDisposable
        {
            public readonly object Target;
            public readonly EventInfo Event;
            public readonly Delegate Handler;
            private bool m_isSuspended;

            public bool IsSuspended
            {
                get { return m_isSuspended; }
            }

            public EventAttachment(object target, EventInfo info, Delegate handler)
            {
                this.Target = target;
                this.Event = info;
                this.Handler = handler;
                // Subscribing here makes the entry active from creation, and m_isSuspended starts
                // false to match.
                this.Event.AddEventHandler(this.Target, this.Handler);
            }

            public Delegate[] GetInvocationList()
            {
                // Reads the delegate from a field on the declaring type that has the event's name;
                // an event whose delegate is not stored in such a field has none to find and
                // raises NotSupportedException.
                FieldInfo fieldInfo = Event.DeclaringType.GetField(Event.Name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                if (fieldInfo == null)
                {
                    throw new NotSupportedException();;
                }
                Delegate d = (Delegate)fieldInfo.GetValue(Target);
                if(d == null)
                {
                    // A null field means nothing is subscribed, which is returned as an empty
                    // array rather than null.
                    return new Delegate[0];
                }
                return d.GetInvocationList();
            }

            public void Suspend()
            {
                // The flag stops a second Suspend from removing the handler again, and lets Resume
                // re-add only what Suspend removed.
                if(!m_isSuspended)
                {
                    m_isSuspended = true;
                    Event.RemoveEventHandler(Target, Handler);
                }
            }

            public void Resume()
            {
                if (m_isSuspended)
                {
                    m_isSuspended = false;
                    Event.AddEventHandler(Target, Handler);
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                // A suspended entry is already off the event, so only an active one is
                // unsubscribed; the finalizer path passes false and touches nothing.
                if (!m_isSuspended)
                {
                    if (disposing)
                    {
                        this.Event.RemoveEventHandler(this.Target, this.Handler);
                    }
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~EventAttachment()
            {
                this.Dispose(false);
            }
        }
        #endregion

        /// <summary>
        /// Entries in attach order; the same target, event and handler may appear more than once,
        /// and each is a separate subscription.
        /// </summary>
        private readonly List<EventAttachment> m_attachments = new List<EventAttachment>();
        private bool m_disposed;

        #region Public Methods

        /// <summary>
        /// Looks up only public events of the target's runtime type; a null target fails at GetType
        /// with NullReferenceException.
        /// </summary>
        public void Attach(object target, string eventName, Delegate handler)
        {
            Type type = target.GetType();
            EventInfo info;
            try
            {
                info = type.GetEvent(eventName);
                Attach(target, info, handler);
            }
            catch (ArgumentNullException e)
            {
                // GetEvent returns null for an unknown name, which the overload below turns into
                // ArgumentNullException; it is rethrown here as an ArgumentException naming the
                // event and the type.
                throw new ArgumentException(string.Format("Event '{0}' not supported on type '{1}'.", eventName, type.FullName), e);
            }
        }

        protected internal void Attach(object target, EventInfo info, Delegate handler)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            EventAttachment att = new EventAttachment(target, info, handler);
            m_attachments.Add(att);
        }

        public void Detach(object target, string eventName, Delegate eventHandler)
        {
            EventAttachment att;
            // The target is matched by reference, the event by name and the handler by delegate
            // equality; only the first match is removed, so a handler attached twice needs two
            // calls.
            att = m_attachments.Find(delegate(EventAttachment attachment)
            { 
                return attachment.Target == target
                    && attachment.Event.Name == eventName
                    && attachment.Handler == eventHandler;
            });
            if (att != null)
            {
                m_attachments.Remove(att);
                att.Dispose();
            }
        }

        public void Detach(object target, string eventName)
        {
            List<EventAttachment> atts;
            // A null name selects every entry of the target, which is how DetachAll(target) works.
            if (eventName == null)
            {
                atts = m_attachments.FindAll(delegate(EventAttachment attachment)
                {
                    return attachment.Target == target;
                });
            }
            else
            {
                atts = m_attachments.FindAll(delegate(EventAttachment attachment)
                {
                    return attachment.Target == target && attachment.Event.Name == eventName;
                });
            }
            // Each selected entry is taken out of the list and disposed, which unsubscribes it
            // unless it was suspended.
            for (int i = atts.Count - 1; i >= 0; i--)
            {
                EventAttachment att = atts[i];
                m_attachments.Remove(att);
                att.Dispose();
            }
        }

        public void DetachAll(object target)
        {
            this.Detach(target, null);
        }

        public void DetachAll()
        {
            // Walking backwards keeps the remaining indexes valid while entries are removed.
            for (int i = m_attachments.Count - 1; i >= 0; i--)
            {
                EventAttachment att = m_attachments[i];
                m_attachments.Remove(att);
                att.Dispose();
            }
        }

        public void Suspend(object target, string eventName)
        {
            List<EventAttachment> atts;
            if (eventName == null)
            {
                atts = m_attachments.FindAll(delegate(EventAttachment attachment)
                {
                    return attachment.Target == target;
                }); 
            }
            else
            {
                atts = m_attachments.FindAll(delegate(EventAttachment attachment)
                {
                    return attachment.Target == target && attachment.Event.Name == eventName;
                }); 
            }
            for (int i = atts.Count - 1; i >= 0; i--)
            {
                // Entries that are already suspended ignore the call, so repeated or overlapping
                // calls have no further effect.
                atts[i].Suspend(); 
            }
        }

        public void SuspendAll(object target)
        {
            this.Suspend(target, null);
        }

        public void SuspendAll()
        {
            for (int i = m_attachments.Count - 1; i >= 0; i--)
            {
                m_attachments[i].Suspend();
            }
        }

        public void Resume(object target, string eventName)
        {
            List<EventAttachment> atts;
            if (eventName == null)
            {
                atts = m_attachments.FindAll(delegate(EventAttachment attachment)
                {
                    return attachment.Target == target;
                });
            }
            else
            {
                atts = m_attachments.FindAll(delegate(EventAttachment attachment)
                {
                    return attachment.Target == target && attachment.Event.Name == eventName;
                });
            }
            for (int i = atts.Count - 1; i >= 0; i--)
            {
                // Only suspended entries are re-subscribed; active ones ignore the call, so a
                // handler is never added twice this way.
                atts[i].Resume();
            }
        }

        public void ResumeAll(object target)
        {
            this.Resume(target, null);
        }

        public void ResumeAll()
        {
            for (int i = m_attachments.Count - 1; i >= 0; i--)
            {
                m_attachments[i].Resume();
            }
        }
        #endregion

        /// <summary>
        /// Runs once, guarded by m_disposed. Only an explicit Dispose detaches entries, because the
        /// finalizer path must not touch other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    this.DetachAll();
                }
                this.m_disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EventManager()
        {
            this.Dispose(false);
        }
    }
}

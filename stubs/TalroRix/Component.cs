// Stand-in for the TalroRix host's block base class. The host program (a visual-programming
// designer and runtime) can't be had here; this holds only the members the blocks call, each
// doing what the host does for a block.
using System;
using System.ComponentModel;

namespace TalroRix
{
    public class Component : System.ComponentModel.Component
    {
        protected string m_status = "No Errors";
        protected string m_strHelpUrl;
        protected ExceptionNotification m_exceptionNotification = new ExceptionNotification();

        /// <summary>
        /// The host's entry for running one block: the block's run, then its data events.
        /// </summary>
        public void Run()
        {
            RunBlock();
            GenerateDataEvents();
        }

        protected virtual void RunBlock() { }
        protected virtual void GenerateDataEvents() { }

        // The host draws a pin for each; the stand-in has no designer to draw them in.
        protected void AddPin(string name, PinType type) { }
        protected void AddPin(string name, PinType type, PinGroup group) { }
        protected void AddPin(string name, PinType type, int outputGroup) { }

        // The host marks the pin as set; nothing here waits on pins.
        protected void PropertySet(string name) { }

        protected void RaiseEvent(EventHandler handler, int group) { Raise(handler); }
        protected void RaiseEvent(EventHandler handler, EventSelector group) { Raise(handler); }
        protected void RaiseEvent(EventHandler handler, EventPriority group) { Raise(handler); }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The host surfaces a block's error by throwing it to whoever runs the block.
        /// </summary>
        protected void ReportError(TalroRixException exception)
        {
            throw exception;
        }

        protected string ControlName
        {
            get { return Site != null ? Site.Name : GetType().Name; }
        }

        protected void CheckLicense()
        {
            LicenseManager.Validate(GetType(), this);
        }
    }

    /// <summary>
    /// Holds an input error of a block until its next input is set.
    /// </summary>
    public class ExceptionNotification
    {
        public TalroRixException Exception { get; set; }

        public bool Flag
        {
            get { return Exception != null; }
        }

        public void Clear()
        {
            Exception = null;
        }
    }
}

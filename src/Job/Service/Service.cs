using Zentevik.EvvaVex.Public.Interfaces.Job.Service;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Job.Service
{
	/// <summary>
	/// Implements IServiceStatus.
	/// </summary>
	public class Service : System.MarshalByRefObject, IServiceStatus, IServiceStatusUpdate, IServiceStatusEvents
	{

		/// <summary>
		/// The identifier of this service.
		/// </summary>
        protected internal string id = null;

		/// <summary>
		/// The name of this service.
		/// </summary>
        protected internal string name = "Service";

		/// <summary>
		/// The status of this service.
		/// </summary>
		private int status;

		/// <summary>
		/// Service that holds an integer status and raises ServiceStatusChanged on every set,
		/// including when the value is unchanged.
		/// </summary>
		private int[] inListenerUpdate = new int[1];

		/// <summary>
		/// Constructor.
		/// </summary>
		public Service()
		{
			// The default id joins the name and the hash code in hex, so two instances can share
			// an id when their hash codes collide.
			id = name + "@" + Convert.ToHexString(this.GetHashCode(), 0, false);
		}

		/// <summary>
		/// Get the identifier of this service.
		/// </summary>
		/// <returns>The identifier of this service.</returns>
		protected internal virtual string GetID()
		{
			return id;
		}

		/// <summary>
		/// Log a string.
		/// </summary>
		/// <param name="str">The string to log.</param>
        protected internal virtual void Log(string str)
		{
            if (LogEvent.service.isOn)
            {
                // Log lines have the form "id:status:message".
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(GetID());
                strBuilder.Append(":");
                strBuilder.Append(Status);
                strBuilder.Append(":");
                strBuilder.Append(str);
                Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogInfo(LogEvent.service,strBuilder.ToString());
            }
		}

		/// <summary>
		/// Convert to String.
		/// </summary>
		/// <returns>A string representation of this service.</returns>
		public override string ToString()
		{
			return GetID();
		}

		/// <summary>
		/// Fire the ServiceStatusChanged event.
		/// </summary>
		private void FireServiceStatusChangedEvent()
		{
			// Handlers run on the thread that set the status. An exception in a handler reaches
			// the setter's caller after the status has already changed.
			if (eventHandler != null)
			{
				if (LogEvent.service.isOn)
				{
					Log("fireServiceStatusChangedEvent(" + status + ")");
				}
				eventHandler(this, status);
			}
		}

		/// <summary>
		/// Handlers of the ServiceStatusChanged event.
		/// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Job.Service.ServiceStatusEventHandler eventHandler = null;

		/// <summary>
		/// Get the status of the service.
		/// </summary>
		public virtual int Status
		{
			get
			{
				return status;
			}
			set
			{
				if (LogEvent.service.isOn)
				{
					Log("setStatus(" + value + ")");
				}
                // The status is stored before the event fires, so handlers that read Status see
                // the new value.
                status = value;
				FireServiceStatusChangedEvent();
			}
		}

		/// <summary>
		/// Add or remove event handler for ServiceStatusChanged.
		/// </summary>
        public event Zentevik.EvvaVex.Public.Interfaces.Job.Service.ServiceStatusEventHandler ServiceStatusChanged
		{
			add
			{
				// Add and remove are serialized on this instance. Delegates are immutable, so the
				// firing code reads a consistent handler list.
				lock (this)
				{
					eventHandler = eventHandler + value;
				}
			}
			remove
			{
				lock (this)
				{
					eventHandler = eventHandler - value;
				}
			}
		}

	}
}

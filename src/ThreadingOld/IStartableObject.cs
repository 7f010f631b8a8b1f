using System;

namespace GalroRo.Interior.ThreadingOld
{
    #region Status
    /// <summary>
    /// Start class state enumeration.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The values run in lifecycle order: a startable object moves from Starting to Started,
        /// and through Stopping to Stopped. OnHold means it is out of service without being
        /// stopped.
        /// </summary>
        Starting,   // System is starting
        Started,    // System is completely started
        OnHold,     // System is out of service
        Stopping,   // System is stopping
        Stopped     // System is completely stopped
    }
    #endregion

    #region IStartableStatus
    /// <summary>
    /// Interface indicating the management view of a startable object.
    /// </summary>
    public interface IStartableStatus: IDisposable
    {
        /// <summary>
        /// Indicates the status of a startable object.
        /// </summary>
        Status Status
        {
            // Read-only view of the state. Controlling the object is only possible through
            // IStartable.
            get;
        }

        /// <summary>
        /// Indicates that a startable object is up and running.
        /// </summary>
        bool Running
        {
            // This is the read-only form. IStartable hides it with a settable Running.
            get;
        }

        /// <summary>
        /// Invoked when an object starts.
        /// </summary>
        event EventHandler Started;

        /// <summary>
        /// Invoked when an object stops.
        /// </summary>
        event EventHandler Stopped;
    }
    #endregion

    #region IStartable
    /// <summary>
    /// Interface for controlling startable objects, objects that must be
    /// started and stopped.
    /// </summary>
    public interface IStartable : IStartableStatus
    {
        /// <summary>
        /// Indicates that a startable object is up and running.
        /// Setting 'Running' to 'true' is equivalent to calling Start().
        /// Seetting 'Running' to 'false' is equivalent to calling 'Stop()'
        /// </summary>
        new bool Running
        {
            // The getter reports the same state as the base Running.
            get;
            // Setting true is meant to act like Start() and setting false like Stop().
            // Implementations must keep the two paths consistent.
            set;
        }

        /// <summary>
        /// Start a startable object. This operation will raise the
        /// 'Started' event if is not currently running An object is 
        /// either running or not.  Attempting to start a running 
        /// object will result in an exception.
        /// </summary>
        /// <returns>'true' if the object was successfully started otherwise 'false'</returns>
        bool Start();

        /// <summary>
        /// Stop a startable object.  This operation will raise the
        /// 'Stopped' event if is not currently running An object is 
        /// either running or not.  Atempting to start a running 
        /// object will result in an exception.
        /// </summary>
        void Stop();
        /// <summary>
        /// Restarts a thread if possible
        /// </summary>
        /// <returns>True if restarted ok</returns>
        bool Restart();
    }
    #endregion


}

/*
 * Writes each log message as one entry in a Windows event log. The constructors fill in the
 * "Application" log and AdditionalInfo.All where they are not given. They register the event
 * source if it does not exist yet and open an EventLog for it. Each WriteMessage picks the entry
 * type from the message flags and formats the text through a TextFormaterVirtical that shares the
 * sink's ExtraInfoProcessor. The drained buffer is written as the entry, and DisposeObject closes
 * the log.
 */
using System;
using System.Diagnostics; // used for System.Diagnostics.EventLog class


namespace GalroRo.Interior.Logging.LogSinks
{
    public class EventLogSink: global::GalroRo.Interior.Logging.LogSink
    {
        public EventLogSink( MessageType mtFilter, String strSourceName )
            : this( mtFilter, AdditionalInfo.All, "Application", strSourceName )
        {
        }

        public EventLogSink( MessageType mtFilter, AdditionalInfo aiExtraInfo, String strSourceName )
            : this( mtFilter, aiExtraInfo, "Application", strSourceName )
        {
        }

        public EventLogSink( MessageType mtFilter, String strLogName, String strSourceName )
            : this( mtFilter, AdditionalInfo.All, strLogName, strSourceName )
        {
        }

        public EventLogSink( MessageType mtFilter, AdditionalInfo aiExtraInfo, String strLogName, String strSourceName )
            : base( mtFilter, aiExtraInfo )
        {
            // Timestamp, user name and computer name are marked as native to this sink.
            this.NativeExtraInfo = AdditionalInfo.TimeStamp | AdditionalInfo.UserName | AdditionalInfo.ComputerName;

            // The formatter gets the base class's processor, so the sink and the formatter read
            // the same extra-info settings.
            _tfvFormatter = new global::GalroRo.Interior.Logging.Formater.TextFormaterVirtical( ExtraInfoProcessor );

            // A source is registered only when none of this name exists; an existing source is
            // left as it is.
            if( !EventLog.SourceExists( strSourceName ) )
            {
                EventSourceCreationData escdSource= new EventSourceCreationData( strSourceName, strLogName );
                EventLog.CreateEventSource( escdSource );
            }

            _eventLog = new System.Diagnostics.EventLog();

            // Configure the name of the event log to receive the log messages, and the source. 
            _eventLog.Log = strLogName;
            _eventLog.Source = strSourceName;
            // Entries go to the event log of the local machine.
            _eventLog.MachineName = Environment.MachineName;
        }

        /// <summary>
        ///  Closes the event log.
        /// </summary>
        protected override void DisposeObject(bool bDisposing)
        {
            // Setting the field to null makes a repeated dispose skip Close.
            if (_eventLog != null)
            {
                _eventLog.Close();
                _eventLog = null;
            }

            base.DisposeObject( bDisposing );
        }

        public override void WriteMessage( string strMessage, string strCategory, MessageType mtOut, AdditionalInfo aiExtraInfo )
        {
            EventLogEntryType elet= EventLogEntryType.Information;

            if( ( mtOut & MessageType.Warning ) != MessageType.None )
            {
                elet = EventLogEntryType.Warning;
            }

            // Error is checked after Warning, so a type with both flags becomes an Error entry. A
            // type with neither flag stays Information.
            if( ( mtOut & MessageType.Error ) != MessageType.None )
            {
                elet = EventLogEntryType.Error;
            }

            // Open, write, close and GetBuffer run in that order. GetBuffer empties the formatter,
            // so each entry holds only this message.
            _tfvFormatter.OpenMessage( strCategory, aiExtraInfo );
            _tfvFormatter.WriteLine( strMessage );
            _tfvFormatter.CloseMessage();

            _eventLog.WriteEntry( _tfvFormatter.GetBuffer(), elet );
        }

        /// <summary>
        /// Write a new log entry with the specified message.
        /// </summary>
        public override void WriteMessage( MessageBuilder lmMessage, MessageType mtOut )
        {
            EventLogEntryType elet= EventLogEntryType.Information;

            if( ( mtOut & MessageType.Warning ) != MessageType.None )
            {
                elet = EventLogEntryType.Warning;
            }

            if( ( mtOut & MessageType.Error ) != MessageType.None )
            {
                elet = EventLogEntryType.Error;
            }

            // Here the category and extra info come from the builder itself and not from
            // parameters.
            _tfvFormatter.OpenMessage( lmMessage.Category, lmMessage.ExtraInfo );
            _tfvFormatter.WriteLine( lmMessage );
            _tfvFormatter.CloseMessage();

            _eventLog.WriteEntry( _tfvFormatter.GetBuffer(), elet );

        }

        #region Private Fields

        private readonly global::GalroRo.Interior.Logging.Formater.TextFormaterVirtical _tfvFormatter;

        EventLog _eventLog;

        #endregion Private Fields
    } // class EventLogSink
}

namespace GalroRo.Interior.Threading.Model {
    using System;
    using System.Collections.Generic;
    using Threading.Specialised;
    /// <summary>
    /// Thread-safe list of agenda items, in which each task can appear at most once.
    /// </summary>
    public class AgendaItemCollection<TRun> where TRun : ITask {
        #region Fields
        private object m_objLock = new object();
        private ITaskManager m_tmOwner = null;
        private readonly List<AgendaItem<TRun>> m_lstScheduledItems = null;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        internal AgendaItemCollection( ITaskManager tmOwner ) {
            m_tmOwner = tmOwner;
            m_lstScheduledItems = new List<AgendaItem<TRun>>();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Get the number of tasks in this list.
        /// </summary>
        public int Count {
            get {
                lock( m_objLock ) {
                    return m_lstScheduledItems.Count;
                }
            }
        }
        /// <summary>
        /// Get an agenda item from its position in the collection.
        /// </summary>
        /// <param name="intIndex">Index to the required item.</param>
        /// <returns>Agenda Item if found.</returns>
        public AgendaItem<TRun> this[ int intIndex ] {
            get {
                lock( m_objLock ) {
                    return m_lstScheduledItems[ intIndex ];
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Add a manual schedule to the schedule list.
        /// </summary>
        public AgendaItem<TRun> Add( ISchedule scDiary, TRun tAdd ) {
            return this.Add( scDiary, TimeSpan.Zero, tAdd );
        }
        /// <summary>
        /// Add a manual schedule to the schedule list.
        /// </summary>
        public AgendaItem<TRun> Add( ISchedule scDiary, TimeSpan tsMaxRunTime, TRun tAdd ) {
            AgendaItem<TRun> aiFound = null;
            lock( m_objLock ) {
                // Duplicates are detected with Object.Equals on the task, so equality overrides on
                // TRun decide what counts as the same task.
                aiFound = m_lstScheduledItems.Find( delegate( AgendaItem<TRun> test ) { return Object.Equals( test.Task, tAdd ); } );
                if( aiFound == null ) {
                    aiFound = new AgendaItem<TRun>( scDiary, tsMaxRunTime, tAdd );
                    m_lstScheduledItems.Add( aiFound );
                } else {
                    throw new ArgumentException( "Task already in the list." );
                }
            }
            // The owner is woken outside the lock so it looks at the new item at once.
            m_tmOwner.WakeManager();
            return aiFound;
        }
        /// <summary>
        /// Remove the task from the agenda.
        /// </summary>
        public void Remove( TRun tRemove ) {
            lock( m_objLock ) {
                int intIndex = m_lstScheduledItems.FindIndex( delegate( AgendaItem<TRun> test ){ return Object.Equals( test.Task, tRemove ); } );
                if( intIndex != -1 ) {
                    m_lstScheduledItems.RemoveAt( intIndex );
                }
            }
        }
        /// <summary>
        /// Clear the agenda.
        /// </summary>
        public void Clear() {
            lock( m_objLock ) {
                m_lstScheduledItems.Clear();
            }
        }
        /// <summary>
        /// Indicates if the supplied task is part of this agenda.
        /// </summary>
        public bool Contains( TRun tRun ) {
            // This single call takes the lock itself; a separate Contains then Find sequence is
            // not atomic.
            return ( this.IndexOf( tRun ) != -1 );
        }
        /// <summary>
        /// Gets the matching Agenda Item for a task.
        /// </summary>
        public AgendaItem<TRun> Find( TRun tRun ) {
            lock( m_objLock ) {
                return m_lstScheduledItems.Find( delegate( AgendaItem<TRun> test ){ return Object.Equals( test.Task, tRun ); } );
            }
        }
        /// <summary>
        /// Gets the index for the autual task.
        /// </summary>
        public int IndexOf( TRun tRun ) {
            lock( m_objLock ) {
                return m_lstScheduledItems.FindIndex( delegate( AgendaItem<TRun> test ){ return Object.Equals( test.Task, tRun ); } );
            }
        }
        /// <summary>
        /// Count the iminent tasks.
        /// </summary>
        /// <param name="intTimeWhithin">Time defining whitin iminent.</param>
        /// <returns>Number of imminent tasks.</returns>
        public int CountIminentTasks( int intTimeWhithin ) {
            lock ( m_objLock ) {
                int intCount = 0;
                for( int intIndex = 0; intIndex < m_lstScheduledItems.Count; intIndex++ ) {
                    AgendaItem<TRun> siRun = m_lstScheduledItems[ intIndex ];
                    if ( siRun.Task.IsExecuting() ) {
                        intCount++;
                    }
                    else if ( siRun.Adjenda.IsRunable() ) {
                        // The wait is measured from the item's last start time.
                        if ( siRun.Adjenda.TimeUntilNextRun( siRun.LastStart ) <= intTimeWhithin ) {
                            intCount++;
                        }
                    }
                }
                return intCount;
            }
        }
        #endregion
    }
}

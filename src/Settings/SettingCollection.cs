namespace GalroRo.Interior.Settings {
    using System.Collections.Generic;
    using System.Collections;
    /// <summary>
    /// Represents a collection of settings.
    /// </summary>
    public class SettingCollection : IEnumerable<KeyValuePair<string, Setting>> {
        #region Fields
        /// <summary>
        /// The setting this collection belongs to. Path lookups are delegated to it.
        /// </summary>
        private readonly Setting          _setOwner;
        private readonly Dictionary<string, Setting> _dictValues = new Dictionary<string,Setting>();
        #endregion
        #region Constructor
        internal SettingCollection( Setting setOwner ) {
            _setOwner = setOwner;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Get the number of settings in this collection.
        /// </summary>
        public int Count {
            get {
                return _dictValues.Count;
            }
        }
        /// <summary>
        /// Gets a setting based on the path provided.
        /// </summary>
        /// <param name="strPath">Backslash or slash separated path.</param>
        /// <returns>The Setting</returns>
        public Setting this[ string strPath ] {
            get {
                // The indexer creates any missing path through the owner instead of returning
                // null; use Find to test for existence.
                return _setOwner.AddPath( strPath );
            }
        }
        #endregion
        #region IEnumerable<KeyValuePair<string,Setting>> Members
        /// <summary>
        /// Iterate through this SettingCollection.
        /// </summary>
        public IEnumerator<KeyValuePair<string, Setting>> GetEnumerator() {
            return _dictValues.GetEnumerator();
        }
        #endregion
        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator() {
            return _dictValues.GetEnumerator();
        }
        #endregion
        #region Collection Management
        /// <summary>
        /// Add a setting to this SettingCollection.
        /// </summary>
        /// <param name="strName">Name of the setting.</param>
        /// <returns>The newly added Setting.</returns>
        public Setting Add( string strName ) {
            Setting setTarget;
            // An existing name is returned as is, so adding a duplicate name is harmless and
            // returns the original setting.
            if( !_dictValues.TryGetValue( strName, out setTarget ) ) {
                // Check that it is a valid entry name
                SettingStore.CheckEntryName( strName, true );
                // Add a new setting ready for population
                setTarget = new Setting( this );
                _dictValues.Add( strName, setTarget );
            }
            return setTarget;
        }
        /// <summary>
        /// Add a SettingCollection to this SettingCollection.
        /// </summary>
        /// <param name="scAdd">SettingColleciton to add.</param>
        /// <param name="bOverwrite">Should settings in this collection be overwritten.</param>
        public void Add( SettingCollection scAdd, bool bOverwrite ) {
            Setting setTarget;
            // Merges recursively. New keys are always copied in, but existing leaf values are
            // replaced only when bOverwrite is true.
            foreach( KeyValuePair<string, Setting> setPair in scAdd._dictValues ) {
                if( _dictValues.TryGetValue( setPair.Key, out setTarget ) ) {
                    // Branches are never loaded directly; their children are merged by the
                    // recursion below.
                    if( bOverwrite && !setTarget.IsBranch() ) {
                        // An overwritten value counts as a change, so a later Save writes it.
                        if( !object.Equals( setTarget.Value, setPair.Value.Value ) ) _setOwner.GetRoot().ValueChanged();
                        setTarget.Load( setPair.Value );
                    }
                } else {
                    // Add a new setting ready for population
                    setTarget = new Setting( this );
                    _dictValues.Add( setPair.Key, setTarget );
                    // Populate the new setting
                    if( !setPair.Value.IsBranch() ) {
                        setTarget.Load( setPair.Value );
                    }
                }
                // The recursion also runs for freshly added entries, so whole subtrees are copied.
                if ( setPair.Value.IsSameTypeAndPossibleBranch( setTarget ) ) {
                    setTarget.Children.Add( setPair.Value.Children, bOverwrite );
                }
            }
        }
        /// <summary>
        /// Update values of this SettingCollection with another SettingCollection.
        /// </summary>
        /// <param name="scAdd">SettingColleciton to add.</param>
        public void Update( SettingCollection scAdd ) {
            Setting setTarget;
            // Unlike Add, keys missing from this collection are skipped, so Update never adds new
            // entries.
            foreach( KeyValuePair<string, Setting> setPair in scAdd._dictValues ) {
                if( _dictValues.TryGetValue( setPair.Key, out setTarget ) ) {
                    if ( setPair.Value.IsSameTypeAndBranch( setTarget ) ) {
                        setTarget.Children.Update( setPair.Value.Children );
                    } else if ( setPair.Value.IsSameTypeAndValue( setTarget ) ) {
                        // The incoming value wins only if it is as new or newer; on equal
                        // LastChange times the incoming value is taken.
                        if ( setTarget.LastChange <= setPair.Value.LastChange )
                            setTarget.Load( setPair.Value );
                    }
                }
            }
        }
        /// <summary>
        /// Remove a setting from this SettingCollection.
        /// </summary>
        /// <param name="strName">Name of the setting.</param>
        public void Remove( string strName ) {
            if( _dictValues.Remove( strName ) ) _setOwner.GetRoot().ValueChanged();
        }
        /// <summary>
        /// Clear this SettingCollection.
        /// </summary>
        public void Clear() {
            if( _dictValues.Count > 0 ) _setOwner.GetRoot().ValueChanged();
            _dictValues.Clear();
        }
        /// <summary>
        /// Determine if the setting is present in this SettingCollection.
        /// </summary>
        /// <param name="strName">Name of the setting.</param>
        /// <returns>Is the name present.</returns>
        public bool Contains( string strName ) {
            return _dictValues.ContainsKey( strName );
        }
        /// <summary>
        /// Find the setting based in it's name.
        /// </summary>
        /// <param name="strName">Name of the setting.</param>
        /// <returns>The Setting or null if not found.</returns>
        public Setting Find( string strName ) {
            Setting setResult;
            if( _dictValues.TryGetValue( strName, out setResult ) ) {
                return setResult;
            }
            return null;
        }
        #endregion
        #region Internal Stuff
        internal Setting Owner {
            get {
                return _setOwner;
            }
        }
        #endregion
    }
}

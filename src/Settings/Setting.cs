using System;

namespace GalroRo.Interior.Settings
{
    public class Setting
    {
        /// <summary>
        /// Both backslash and slash separate path segments, so "a\b" and "a/b" address the same
        /// node. Doubled separators give an empty segment name, and an empty path gives one segment
        /// named "".
        /// </summary>
        private static readonly char[] s_achSplit = new[] { '\\', '/' };

        private readonly SettingCollection _scOwner;

        private object _objValue;
        private DateTime _dtLastChange;

        internal Setting(SettingCollection scOwner)
            : this (scOwner, null)
        {
        }

        /// <summary>
        /// Even creating a node counts as a change and is reported to the root. Building a path
        /// with AddPath therefore marks the store as needing a save.
        /// </summary>
        internal Setting(SettingCollection scOwner, Object objValue)
        {
            this._scOwner = scOwner;
            this._objValue = objValue;
            this._dtLastChange = DateTime.Now;

            // The top-most ancestor is expected to be a SettingStore. ValueChanged is called on
            // whatever GetRoot returns.
            GetRoot().ValueChanged();
        }

        public object Value
        {
            get { return this._objValue; }
            set
            {
                // Only a branch that has children is refused. An empty branch can still be
                // overwritten with a plain value.
                if (this.HasChildren())
                    throw new ArgumentException("A setting branch cannot have a Value.");

                // An equal value leaves the timestamp alone and sends no notification.
                if (!Object.Equals(this._objValue, value))
                {
                    this._objValue = value;
                    _dtLastChange = DateTime.Now;

                    GetRoot().ValueChanged();
                }
            }
        }

        public DateTime LastChange { get { return this._dtLastChange; } internal set { this._dtLastChange = value; } }

        public Setting Parent { get { return this._scOwner == null ? null : this._scOwner.Owner; } }

        /// <summary>
        /// Gets or sets the value at the given path, creating the path if it
        /// doesn't exist yet.
        /// </summary>
        public object this[string strPath]
        {
            get
            {
                return this.AddPath(strPath).Value;
            }
            set
            {
                this.AddPath(strPath).Value = value;
            }
        }

        public SettingCollection Owner { get { return this._scOwner; } }

        /// <summary>
        /// A node whose value is null is turned into an empty branch here. That means reading
        /// Children, including through GotoPath, changes the node. A node holding a plain value
        /// fails the cast instead.
        /// </summary>
        public SettingCollection Children
        {
            get
            {
                if (this._objValue == null)
                {
                    this._objValue = new SettingCollection(this);
                }

                return (SettingCollection)_objValue;
            }
        }

        /// <summary>
        /// Get just the value of the node and pass in a default if the value isn't
        /// fill yet.
        /// </summary>
        /// <param name="objDefault">The default value for this node if it isn't set.</param>
        /// <returns>The value of the node after possibaly updating a blank value for the next call.</returns>
        public object GetValue(object objDefault)
        {
            this.SetValueIfAbsent(objDefault);
            return this.Value;
        }

        /// <summary>
        /// This version add the strPath and then gets the value. NOTE: This always adds
        /// the path which could create the path. I think on this it is best to create 
        /// the path if it doesn't exist since we support this for the default.
        /// </summary>
        /// <param name="strPath">The path of the setting to retrieve.</param>
        /// <param name="objDefault">The default value in case the path or the value doesn't exist.</param>
        /// <returns>The value of the node or the default if not specified.</returns>
        public object GetValue(string strPath, object objDefault)
        {
            // The path is created even when only reading, so each missing segment is added and
            // reported to the root.
            var setValue = this.AddPath(strPath);

            setValue.SetValueIfAbsent(objDefault);

            return setValue.Value;
        }

        /// <summary>
        /// The default is written first, so a missing or empty value is typed T from the start.
        /// </summary>
        public T GetValue<T>(string strPath, T objDefault)
        {
            var setValue = this.AddPath(strPath);

            setValue.SetValueIfAbsent(objDefault);

            // If the stored value cannot be cast to T, it is replaced by the default and the
            // default is returned. A null stored for a value-type T also fails the cast.
            try
            {
                return (T)setValue.Value;
            }
            catch (Exception)
            {
                setValue.Value = objDefault;
                // Ignore un-convertable type errors.
            }

            return objDefault;
        }

        public Setting SetValue(string strPath, object objValue)
        {
            var setValue = this.AddPath(strPath);

            setValue.Value = objValue;

            return setValue;
        }

        /// <summary>
        /// An empty string counts as absent, so it is replaced as well.
        /// </summary>
        public void SetValueIfAbsent(Object objValue)
        {
            if (!this.HasValue())
            {
                this.Value = objValue;
            }
        }

        /// <summary>
        /// This property allows the detection of whether or not the node
        /// is empty in any case. This is useful when determining if a node
        /// needs to be written to the file. 
        /// </summary>
        public bool IsEmpty()
        {
            return (!this.HasValue() && !this.HasChildren());
        }

        /// <summary>
        /// This checks to see if the setting holds a value, where a branch never
        /// has a value and a string value must not be empty.
        /// </summary>
        public bool HasValue()
        {
            // A branch never reports a value, even an empty one.
            if (this._objValue == null) return false;
            if (this._objValue is SettingCollection) return false;
            
            var str = this._objValue as String;

            if (str != null)
            {
                return !String.IsNullOrEmpty(str);
            }

            return true;
        }

        public bool IsBranch()
        {
            return (this._objValue is SettingCollection);
        }

        /// <summary>
        /// Checks to see if the setting has any children (only works for branches).
        /// </summary>
        public bool HasChildren()
        {
            var scChildren = this._objValue as SettingCollection;
            return (scChildren != null && scChildren.Count > 0);
        }

        /// <summary>
        /// A null value counts as a possible branch, because reading Children would turn it into
        /// one.
        /// </summary>
        public bool IsSameTypeAndPossibleBranch(Setting setComp)
        {
            return (this._objValue is SettingCollection && (setComp._objValue == null || setComp._objValue is SettingCollection));
        }

        public bool IsSameTypeAndBranch(Setting setComp)
        {
            return (this._objValue is SettingCollection && setComp._objValue is SettingCollection);
        }

        public bool IsSameTypeAndValue(Setting setComp)
        {
            return (!(this._objValue is SettingCollection) && !(setComp._objValue is SettingCollection));
        }

        /// <summary>
        /// Goto returns the node specified or null if the path doesn't exist. It
        /// allows for a path with multiple items in it or just one setting name.
        /// </summary>
        public Setting GotoPath(string strPath)
        {
            Setting setCur = this;
            // Unlike AddPath, this stops at the first missing segment and returns null.
            string[] arPath = strPath.Split(s_achSplit);

            for (int i = 0; i < arPath.Length; i++)
            {
                // Go to the child, if it doesn't exist return null.
                setCur = setCur.Children.Find(arPath[i]);

                if (setCur == null)
                {
                    break;
                }
            }

            return setCur;
        }

        /// <summary>
        /// This version will add all the entries in the path and then return the node. The path
        /// can contain one or more children to add. This is similar to Goto, but it creates nodes
        /// along the way.
        /// </summary>
        /// <param name="strPath">The path to the child to add or retrieve.</param>
        /// <returns>The child added or retrieved</returns>
        public Setting AddPath(string strPath)
        {
            Setting setCur = this;
            string[] arPath = strPath.Split(s_achSplit);

            for (int i = 0; i < arPath.Length; i++)
            {
                // Go to the child, adding it if it doesn't exist.
                setCur = setCur.Children.Add(arPath[i]);
            }
            return setCur;
        }

        /// <summary>
        /// Loading sets the value and timestamp directly. It skips the equality check, keeps the
        /// given stamp and does not notify the root.
        /// </summary>
        internal void Load(object objValue, DateTime dtStamp)
        {
            this._objValue = objValue;
            this._dtLastChange = dtStamp;
        }

        internal void Load(Setting setValue)
        {
            _objValue = setValue._objValue;
            _dtLastChange = setValue._dtLastChange;
        }

        /// <summary>
        /// Internal simply makes it so that the SettingStore can write .
        /// </summary>
        internal SettingCollection GetChildren()
        {
            return this._objValue as SettingCollection;
        }

        /// <summary>
        /// This walks Parent links up to the top. The result is null if the top node is not a
        /// SettingStore.
        /// </summary>
        internal SettingStore GetRoot()
        {
            var setCur = this;
            while (setCur.Parent != null)
            {
                setCur = setCur.Parent;
            }
            return setCur as SettingStore;
        }
    }
}

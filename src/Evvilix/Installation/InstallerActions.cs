/*
 * Keeps installer actions in an untyped ArrayList behind ICollection, with null-filtering Add and
 * Insert and two linear searches. Both searches cast every element to Action, so anything else
 * stored through Add(object) or the indexer makes them throw InvalidCastException. They return
 * null rather than an empty array when nothing matches.
 */
namespace Evvilix.Installation
{
    using System;
    using System.Collections;
    using System.Globalization;

    [Serializable]
    public class InstallerActions : ICollection
    {
        #region Variables
        private ArrayList _actions;
        #endregion

        #region Constructor
        public InstallerActions()
        {
            _actions = new ArrayList();
        }
        #endregion

        #region Properties & Methods
        #region Add, Insert, Remove, Clear

        /// <summary>
        /// A null action is dropped and 0 is returned, which is also the index of a first real
        /// element, so the return value alone cannot tell rejection from success.
        /// </summary>
        public int Add(object action)
        {
            if (action != null)
                return _actions.Add(action);

            return 0;
        }

        public void Insert(int index, object action)
        {
            // Negative indexes are silently ignored, but an index above Count still throws from
            // ArrayList.Insert.
            if (action != null && index >= 0)
                _actions.Insert(index, action);
        }

        public void Remove(object action)
        {
            if (action != null)
            {
                // Action does not override Equals, so this finds the same instance by reference
                // and removes only its first occurrence.
                int i = _actions.IndexOf(action);
                if (i >= 0)
                    _actions.RemoveAt(i);
            }
        }

        public void Clear()
        {
            _actions.Clear();
        }
        #endregion

        #region FindByPath

        public Action[] FindByPath(ActionType actionType, string path)
        {
            ArrayList foundActions = null;

            int i = 0;
            while (i < _actions.Count)
            {
                Action action = (Action)_actions[i];

                // None works as a wildcard here, so every action's path is compared.
                if (actionType != ActionType.None && actionType != action.ActionType)
                {
                    i++;
                    continue;
                }

                // The comparison is case-insensitive and invariant: C:\Temp matches c:\temp, and a
                // null path matches only actions whose Path is null.
                if (String.Compare(path, action.Path, true, CultureInfo.InvariantCulture) == 0)
                {
                    if (foundActions == null)
                        foundActions = new ArrayList();

                    foundActions.Add(action);
                }

                i++;
            }

            if (foundActions != null)
                return (Action[])foundActions.ToArray(typeof(Action));
            else
                return null;
        }
        #endregion

        #region FindByAction

        public Action[] FindByAction(ActionType actionType)
        {
            ArrayList foundActions = null;

            for (int i = 0; i < _actions.Count; i++)
            {
                Action action = (Action)_actions[i];

                // Unlike FindByPath, None is not a wildcard: FindByAction(None) returns only
                // actions whose type is None.
                if (actionType == action.ActionType)
                {
                    if (foundActions == null)
                        foundActions = new ArrayList();

                    foundActions.Add(action);
                }
            }

            if (foundActions != null)
                return (Action[])foundActions.ToArray(typeof(Action));
            else
                return null;
        }
        #endregion

        #region ICollection Members

        public object this[int index]
        {
            get { return _actions[index]; }
            // The indexer setter accepts null or any object, bypassing the checks in Add.
            set { _actions[index] = value; }
        }

        public bool IsSynchronized
        {
            get { return _actions.IsSynchronized; }
        }

        public int Count
        {
            get { return _actions.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            _actions.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return _actions.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return _actions.GetEnumerator();
        }

        #endregion
        #endregion
    }
}

/*
 * Holds one recorded installer action: its kind, target path, creation time and a forced flag.
 * Every property is serialized as an XML attribute, so a list of actions can round-trip through
 * XmlSerializer.
 */
namespace Evvilix.Installation
{
    using System;
    using System.Xml.Serialization;

    using Evvilix.Sys.Lib.Utils;

    public class Action
    {
        private DateTime _TimeStamp;
        private ActionType _ActionType;
        private string _Path;
        private bool _Forced;

        [XmlAttribute]
        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        [XmlAttribute]
        public ActionType ActionType
        {
            get { return _ActionType; }
            set { _ActionType = value; }
        }

        [XmlAttribute]
        public string Path
        {
            get { return _Path; }
            set { _Path = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public bool Forced
        {
            get { return _Forced; }
            set { _Forced = value; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it leaves TimeStamp at
        /// DateTime.MinValue, ActionType at None, Path null and Forced false until attributes are
        /// read.
        /// </summary>
        public Action()
        { }

        public Action(ActionType type, string path)
        {
            // Stamped with local time at construction, not UTC; Forced stays false in this
            // overload.
            TimeStamp = DateTime.Now;
            ActionType = type;
            this.Path = path;
        }

        public Action(ActionType type, string path, bool forced)
        {
            TimeStamp = DateTime.Now;
            ActionType = type;
            this.Path = path;
            Forced = forced;
        }
    }
}

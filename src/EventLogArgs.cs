/*
 * Carries one log entry to HostEventLog listeners: a severity level, one or more text lines and an
 * error flag. The single-string constructors wrap the text in a new one-element list. The list
 * constructor stores the caller's list reference as it is.
 */
using System;
using System.Collections.Generic;

namespace TELNOVO.PaymentTransactionEngine {
    public class EventLogArgs : EventArgs {
        public enum Level {
            TopLevel = 1,
            Level2 = 2,
            Level3 = 3,
            Level4 = 4
        }

        private Level _eventLevel;
        public Level EventLevel {
            get { return _eventLevel; }
            set { _eventLevel = value; }
        }
        private List<string> _eventText;
        public List<string> EventText {
            get { return _eventText; }
            set { _eventText = value; }
        }
        private bool _error;
        public bool Error {
            get { return _error; }
            set { _error = value; }
        }

        /// <summary>
        /// Leaves EventText null and the level at its default of 0, which is not one of the named
        /// Level values, until the properties are set.
        /// </summary>
        public EventLogArgs() {
        }

        public EventLogArgs(Level level, string text) {
            _eventLevel = level;
            _eventText = new List<string>( new string[] { text } );
            _error = false;
        }

        public EventLogArgs(Level level, string text, bool error) {
            _eventLevel = level;
            _eventText = new List<string>(new string[] { text });
            _error = error;
        }

        public EventLogArgs(Level level, List<string> textLines, bool error) {
            _eventLevel = level;
            _eventText = textLines;
            _error = error;
        }
    }
}

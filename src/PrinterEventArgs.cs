/*
 * Carries a printer event's text and type; values can be set only through the constructor, since
 * the property setters discard assignments.
 */
using System;
using System.Windows;

namespace TELNOVO.PaymentTransactionEngine {
	public class PrinterEventArgs : EventArgs {
		private string _text;
		private PrinterBase.PrinterEventType _eventType;

		public string Text { 
			get { 
				return _text;
			}
			set {}
		}

		public PrinterBase.PrinterEventType EventType { 
			get { 
				return _eventType;
			}
			set {}
		}

		/// <summary>
		/// Leaves Text null and EventType at the enum's default.
		/// </summary>
		public PrinterEventArgs() {
		}

		public PrinterEventArgs(string text, PrinterBase.PrinterEventType eventType) {
			this._text = text;
			this._eventType = eventType;
		}
	}
}

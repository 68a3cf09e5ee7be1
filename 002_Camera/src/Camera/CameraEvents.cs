/*
 * Defines two event payloads. One carries the e-mail type whose notification sending stopped, and
 * the other carries a sending error message with its failure reason. Each value is set only by its
 * constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Camera
{
	public class NotificationSendingStoppedEventArgs : System.EventArgs
	{
		public EmailType EmailType { get; private set; }

		public NotificationSendingStoppedEventArgs( EmailType emailType)
		{
			EmailType = emailType;
		}
	}

	public class EmailSendingErrorEventArgs : System.EventArgs
	{
		public string ErrorMessage { get; private set; }

		public EmailFailureReason Reason { get; private set; }

		public EmailSendingErrorEventArgs(string errorMessage, EmailFailureReason reason)
		{
			ErrorMessage = errorMessage;
			Reason = reason;
		}
	}
}

/*
 * Three immutable event payloads describe an e-mail notification attempt: one when sending starts,
 * one when it succeeds, and one when it fails, which adds a text description and a failure reason.
 * Each carries the e-mail type and sets its values only through its constructor.
 */
using System;
namespace Camera {
    public class NotificationSendingFailedEventArgs: EventArgs {
        public EmailType EmailType { get; private set; }
        public string Description { get; private set; }
        public EmailFailureReason Reason { get; private set; }
        public NotificationSendingFailedEventArgs(EmailType emailType, string description, EmailFailureReason reason) {
            EmailType = emailType;
            Description = description;
            Reason = reason;
        }
    }
    public class NotificationSendingStartedEventArgs: EventArgs {
        public EmailType EmailType { get; private set; }
        public NotificationSendingStartedEventArgs(EmailType emailType) {
            EmailType = emailType;
        }
    }
    public class NotificationSentEventArgs: EventArgs {
        public EmailType EmailType { get; private set; }
        public NotificationSentEventArgs(EmailType emailType) {
            EmailType = emailType;
        }
    }
}

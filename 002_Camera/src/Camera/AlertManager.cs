using DirectShowLib;
using System;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace Camera
{
    /// <summary>
    /// Class that works in conjunction with the <see cref="IEmailer" /> to send out email notifications based
    /// on certain triggers. This is an abstract class which must be inherited and then the pertinent functions
    /// implemented.
    /// </summary>
    public abstract class AlertManager
    {
        protected IEmailer _emailer;
        protected readonly ICameraSettings _settings;
        /// <summary>
        /// Read on every emailer callback to pick the reported email type, so set it before
        /// starting a send; it is not captured per send.
        /// </summary>
        public SendEmailReason _sendEmailReason;
        public String DynamicText;
        /// <summary>
        /// Event that is raised when an email is about to start sending.
        /// </summary>
        public event EventHandler<NotificationSendingStartedEventArgs> NotificationSendingStarted;
        /// <summary>
        /// Event that is raised when an email is successfully sent.
        /// </summary>
        public event EventHandler<NotificationSentEventArgs> NotificationSent;
        /// <summary>
        /// Event that is raised when an email sending fails.
        /// </summary>
        public event EventHandler<NotificationSendingFailedEventArgs> NotificationSendingFailed;
        /// <summary>
        /// Event that is raised when an email sending is stopped.
        /// </summary>
        public event EventHandler<NotificationSendingStoppedEventArgs> NotificationSendingStopped;
        protected AlertManager(IFactory componentFactory, ICameraSettings settings)
        {
            // The emailer is created from these settings, so it is built before the settings field
            // is stored and before subscribing.
            _emailer = componentFactory.CreateEmailer(settings);
            _settings = settings;
            // Runs in the base constructor, so emailer events are wired before any derived
            // constructor body runs.
            Subscribe();
        }

        private void Subscribe()
        {
            _emailer.SendingStarted += _emailer_SendingStarted;
            _emailer.EmailSendingAborted += _emailer_EmailSendingAborted;
            _emailer.ErrorOccurred += _emailer_ErrorOccurred;
            _emailer.EmailSent += _emailer_EmailSent;
        }
        /// <summary>
        /// Callback function to notify that email sending has started.
        /// </summary>
        private void _emailer_SendingStarted(object sender, EventArgs e)
        {
            var args = new NotificationSendingStartedEventArgs(GetEmailType());
            OnNotificationSendingStarted(args);
        }

        /// <summary>
        /// Returns the type of email notification that is currently ongoing depend on
        /// the reason for trying to send an alert
        /// </summary>
        private EmailType GetEmailType()
        {
            // Any reason other than a license plate or a regular interval is reported as motion
            // detection.
            switch (_sendEmailReason)
            {
                case SendEmailReason.LicensePlateDetected:
                    return EmailType.LicensePlateDetection;
                case SendEmailReason.RegularInterval:
                    return EmailType.RegularInterval;
                default:
                    return EmailType.MotionDetection;
            }
        }
        /// <summary>
        /// Invokes the <see cref="NotificationSendingStarted"/> callback.
        /// </summary>
        private void OnNotificationSendingStarted(NotificationSendingStartedEventArgs e)
        {
            NotificationSendingStarted?.Invoke(this, e);
        }
        /// <summary>
        /// Callback function to notify that email sending has been aborted.
        /// </summary>
        private void _emailer_EmailSendingAborted(object sender, EventArgs e)
        {
            // An abort is reported as stopped, not as failed, and carries only the email type.
            OnNotificationSendingStopped(GetEmailType());
        }
        /// <summary>
        /// Invokes the <see cref="NotificationSendingStopped"/> callback.
        /// </summary>
        private void OnNotificationSendingStopped(EmailType emailType)
        {
            NotificationSendingStopped?.Invoke(this, new NotificationSendingStoppedEventArgs(emailType));
        }

        /// <summary>
        /// Callback function to notify that an error was encountered while trying to an email.
        /// An error can get encountered when email server login fails, server timed out etc.
        /// </summary>
        private void _emailer_ErrorOccurred(object sender, EmailSendingErrorEventArgs e)
        {
            // Forwards the emailer's error message and reason unchanged, tagged with the current
            // email type.
            var args = new NotificationSendingFailedEventArgs(GetEmailType(), e.ErrorMessage, e.Reason);
            OnNotificationSendingFailed(args);
        }
        /// <summary>
        /// Invokes the <see cref="NotificationSendingFailed"/> callback.
        /// </summary>
        private void OnNotificationSendingFailed(NotificationSendingFailedEventArgs e)
        {
            NotificationSendingFailed?.Invoke(this, e);
        }
        /// <summary>
        /// Callback function to notify that an email has been successfully sent.
        /// </summary>
        private void _emailer_EmailSent(object sender, EventArgs e)
        {
            var args = new NotificationSentEventArgs(GetEmailType());
            OnNotificationSent(args);
        }
        /// <summary>
        /// Invokes the <see cref="NotificationSent"/> callback.
        /// </summary>
        private void OnNotificationSent(NotificationSentEventArgs e)
        {
            NotificationSent?.Invoke(this, e);
        }
        /// <summary>
        /// Aborts an email in progress.
        /// If no email was in progress this method does nothing.
        /// </summary>
        public void Abort()
        {
            // The abort is requested while still subscribed, so an abort or error event raised
            // during the call still reaches the listeners, as do the events of later sends.
            _emailer.AbortSendingEmail();
        }

        private void Unsubscribe()
        {
            _emailer.SendingStarted -= _emailer_SendingStarted;
            _emailer.EmailSent -= _emailer_EmailSent;
            _emailer.ErrorOccurred -= _emailer_ErrorOccurred;
            _emailer.EmailSendingAborted -= _emailer_EmailSendingAborted;

        }
        /// <summary>
        /// Emailer events are no longer forwarded after this. The emailer field is null, so a
        /// later Abort would throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Unsubscribe();
            _emailer.Dispose();
            _emailer = null;
        }
    }
}

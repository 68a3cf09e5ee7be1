/*
 * Checks whether the audio service is stopped and, when asked to start it, first shows a Yes/No
 * prompt and tries to start the service only if the user answers Yes. The start attempt then waits
 * up to one second for the Running status and reports success or failure as a bool.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using AudioUtilities.StringResources;
using DSUtilities.CustomMessageBox;
using DsServiceController;
namespace AudioUtilities.AudioControl
{
    public static class AudioServiceHelper
    {
        /// <summary>
        /// Returns true for any state that IsStopped does not report as stopped.
        /// </summary>
        public static bool IsAudioServicesRunning() => !new DsServiceController.ServiceController().IsStopped(DsServiceController.ServiceType.Audio);

        /// <summary>
        /// The short-circuit &amp;&amp; means a No answer returns false without touching the
        /// service.
        /// </summary>
        public static bool TryStartAudioService() => ShowAudioServiceNotRuningDialog() && TryStartAudioServiceCore();

        private static bool ShowAudioServiceNotRuningDialog() => ShowAudioServiceNotRuningDialogCore() == CustomDialogResult.Yes;

        private static CustomDialogResult ShowAudioServiceNotRuningDialogCore()
        {
            // The message is the two resource lines, each followed by a newline.
            string text = string.Format("{0}{1}{2}{1}", Strings.WindowsAudioServiceIsNotEnabled, Environment.NewLine, Strings.WouldYouLikeToEnableTheWindowsAudioService);

            string caption = Strings.AudioServiceNotRuning;

            // The using declaration disposes the dialog after ShowDialog returns.
            using var messageBox = new YesNoMsgBox(text, caption, MessageBoxIcon.Asterisk);

            return messageBox.ShowDialog();
        }

        private static bool TryStartAudioServiceCore()
        {
            var serviceController = new DsServiceController.ServiceController();

            serviceController.Start(DsServiceController.ServiceType.Audio);

            return IsAudioServicesRunningCore(serviceController);
        }

        private static bool IsAudioServicesRunningCore(DsServiceController.ServiceController serviceController)
        {
            try
            {
                // A timeout while waiting for Running becomes a false result; other exceptions
                // propagate to the caller.
                serviceController.WaitForStatus(DsServiceController.ServiceType.Audio, ServiceControllerStatus.Running, TimeSpan.FromSeconds(1.0));
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                return false;
            }
            return true;
        }

    }
}

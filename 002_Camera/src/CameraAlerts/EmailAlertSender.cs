/*
 * Sends the alert e-mail for a frame. The inherited send reason picks the message kind, and the
 * e-mail settings decide whether the photo is attached. The sender works on a deep copy of the
 * frame and disposes it right after the chosen send call returns. License plate mail also passes
 * the inherited DynamicText.
 */
using System;
using System.Drawing;
using Camera;
using Camera.ComponentContracts;
using Camera.Settings2;
using DSUtilities.Drawing;

namespace CameraAlerts
{
    internal class EmailAlertSender : AlertManager
    {
        #region Constructor

        public EmailAlertSender(IFactory factory, ICameraSettings iSettings)
            : base(factory, iSettings)
        {
        }

        #endregion

        #region Methods

        #region Public

        public void Send(Image image)
        {
            // The cast requires the incoming image to be a Bitmap, or it throws before any mail is
            // sent.
            using (Image saveCopy = ImageUtilities.CreateDeepCopy((Bitmap)image))
            {
                switch (_sendEmailReason)
                {
                    case SendEmailReason.MotionDetected:
                        if (_settings.AlertSettings.EmailSettings.IncludeJpegPhotos)
                            _emailer.SendMailForMotionDetection(saveCopy);
                        else
                            _emailer.SendMailForMotionDetection();
                        break;
                    case SendEmailReason.LicensePlateDetected:
                        if (_settings.AlertSettings.EmailSettings.IncludeJpegPhotos)
                            _emailer.SendMailForLicensePlateDetection(saveCopy, DynamicText);
                        else
                            _emailer.SendMailForLicensePlateDetection(DynamicText);
                        break;
                    case SendEmailReason.RegularInterval:
                        // Regular-interval mail attaches the photo whatever IncludeJpegPhotos
                        // says.
                        _emailer.SendMailForRegularInterval(saveCopy);
                        break;
                    default:
                        // A send reason not handled above reaches this line and throws, so nothing
                        // is sent for it.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        #endregion
    }
}

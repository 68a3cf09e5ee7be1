/*
 * Builds the concrete camera components behind the IFactory contract, with one creation method per
 * component. Most methods are a single constructor call that forwards their settings or arguments.
 * CreatePtzHelper is the only method with branching. It picks a pan-tilt-zoom backend from the
 * runtime type of the capture settings and, for IP cameras, their IsOnvifCamera flag. It then
 * wraps the chosen backend in a PtzHelper that receives the same rotation angle.
 */
using Camera.ComponentContracts;
using Camera.Settings2;
using CameraComponents.Emailer;
using CameraComponents.FrameFilters;
using CameraComponents.FrameGrabber.Webcam;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever;
using CameraComponents.LicensePlateDetector;
using CameraComponents.MotionDetector;
using CameraProgramLauncher;
using DateTimeOverlay;
using DirectShowPtz;
using FrameBroadcasting;
using HttpCameraCapture;
using MaskFilters;
using MjpegCameraCapture;
using PtzCameraControl;
using PtzSources;
using RtspCameraCapture;
using System.Collections.Generic;
using Video;

namespace CameraComponents
{
   public class Factory : IFactory
   {
      public IFrameGrabber CreateWebcamFrameGrabber(IWebcamCaptureSettings cs)
      {
         return new WebcamFrameGrabber(cs);
      }

      public IEmailer CreateEmailer(ICameraSettings settings)
      {
         return new Emailer.Emailer(settings);
      }

      public IFrameGrabber CreateRtspFrameGrabber(string imageUrl, IIPCameraCaptureSettings ipcs)
      {
         return new RtspFrameGrabber(imageUrl, ipcs);
      }

      public IFrameGrabber CreateJpegFrameGrabber(string imageUrl, IIPCameraCaptureSettings ipcs)
      {
         return new HttpFrameGrabber(imageUrl, ipcs);
      }

      public IFrameGrabber CreateMjpegFrameGrabber(string imageUrl, IIPCameraCaptureSettings ipcs)
      {
         return new MjpegFrameGrabber(imageUrl, ipcs);
      }

      public IMotionDetector CreateMotionDetector()
      {
         return new MotionDetector.MotionDetector();
      }

      /// <summary>
      /// bitRate is passed as given; FrameRecorder multiplies it by 1024 before handing it to its
      /// encoder.
      /// </summary>
      public IFrameRecorder CreateFrameRecorder(string videoFileFullName, int bitRate, int audioChannels, int audioSampleRate)
      {
         return new Recorder.FrameRecorder(videoFileFullName, bitRate, audioChannels, audioSampleRate);
      }

      public IFrameBroadcaster CreateBroadcaster(IBroadcastingSettings bs)
      {
         return new FrameBroadcaster(bs);
      }

      public IAudioPlayer CreateAudioPlayer(AudioFormat audioFormat, int volume)
      {
         return new AudioPlayer(audioFormat, volume);
      }

      public IAudioAlarm CreateAudioAlarm(IAudioAlarmSettings settings)
      {
         return new AudioAlarm(settings);
      }

      public IWorkingImageUrlRetriever CreateWorkingImageUrlRetriever()
      {
         return new WorkingImageUrlRetriever();
      }

      public IFrameFilter CreateRotationFilter(int angle)
      {
         return new RotationFilter(angle);
      }

      public IFrameFilter CreateImageOverlayFilter(IImageLabelSettings labelSettings)
      {
         return new ImageOverlayFilterUsingDrawImage(labelSettings);
      }

      public IFrameFilter CreateTextOverlayFilter(ITextLabelSettings labelSettings)
      {
         return new TextOverlayFilter(labelSettings);
      }

      public IFrameFilter CreateDateTimeOverlayFilter(IDateTimeLabelSettings settings)
      {
         return new DateTimeOverlayFilter(settings);
      }

      /// <summary>
      /// Only the MotionDetectionSettings part of the monitoring settings reaches the mask filter,
      /// so masks come from motion-detection configuration.
      /// </summary>
      public IFrameFilter CreateMaskAreaFilter(IMonitoringSettings ms)
      {
         return new MaskRegionFilter(ms.MotionDetectionSettings);
      }

      public IProgramLauncher CreateProgramLauncher(ILaunchProgramSettings launchProgramSettings)
      {
         return new ProgramLauncher(launchProgramSettings);
      }

      /// <summary>
      /// The type tests choose the backend: DirectShow for webcam settings, IpCameraPtzSource for
      /// IP settings with IsOnvifCamera true, and FallbackPtzSource otherwise.
      /// </summary>
      public IPtzHelper CreatePtzHelper(ICaptureSettings captureSettings, int rotationAngle)
      {
         PtzHelperBase ptzHelperInner;
         // Webcam settings are tested first. IP settings need the ONVIF flag as well, so an
         // IIPCameraCaptureSettings with IsOnvifCamera false goes to FallbackPtzSource, as does
         // any other ICaptureSettings type.
         if (IsWebcam(captureSettings))
            ptzHelperInner = CreateWebcamPtzHelper(captureSettings, rotationAngle);
         else if (IsIpCamera(captureSettings) && IsOnvifCamera(captureSettings))
            ptzHelperInner = CreateOnvifCameraPtzHelper(captureSettings, rotationAngle);
         else
            ptzHelperInner = CreateNonOnvifCameraPtzHelper(captureSettings, rotationAngle);

         // Whichever backend is chosen, callers receive it wrapped in a PtzHelper, never the
         // backend itself, and both objects get the same rotation angle.
         return WrapUpIntoSynchronized(ptzHelperInner, rotationAngle);
      }

      private static bool IsWebcam(ICaptureSettings captureSettings)
      {
         return captureSettings is IWebcamCaptureSettings;
      }

      private static PtzHelperBase CreateWebcamPtzHelper(ICaptureSettings captureSettings, int rotationAngle)
      {
         return new DirectShowPtzController(captureSettings, rotationAngle);
      }

      private static PtzHelper WrapUpIntoSynchronized(PtzHelperBase ptzHelperInner, int rotationAngle)
      {
         return new PtzHelper(ptzHelperInner, rotationAngle);
      }

      private static bool IsIpCamera(ICaptureSettings captureSettings)
      {
         return captureSettings is IIPCameraCaptureSettings;
      }

      /// <summary>
      /// The cast is unchecked, so this must only run after IsIpCamera returns true. The &amp;&amp;
      /// in CreatePtzHelper guarantees that, because it short-circuits when IsIpCamera is false.
      /// </summary>
      private static bool IsOnvifCamera(ICaptureSettings captureSettings)
      {
         return ((IIPCameraCaptureSettings)captureSettings).IsOnvifCamera;
      }

      private static PtzHelperBase CreateOnvifCameraPtzHelper(ICaptureSettings captureSettings, int rotationAngle)
      {
         // The cast holds here because this branch is reached only after IsIpCamera returned true.
         return new IpCameraPtzSource((IIPCameraCaptureSettings)captureSettings, rotationAngle);
      }

      private static PtzHelperBase CreateNonOnvifCameraPtzHelper(ICaptureSettings captureSettings, int rotationAngle)
      {
         // Receives every settings object that is neither webcam settings nor ONVIF-flagged IP
         // camera settings, so it must cope with any ICaptureSettings.
         return new FallbackPtzSource(captureSettings, rotationAngle);
      }

      public Camera.ILicensePlateDetector CreateLicensePlateDetector(string selectedCountry,
         List<string> neighbouringCountries)
      {
         // The selected country and its neighbours are forwarded to the detector without checks.
         return new LicensePlateDetector.LicensePlateDetector(selectedCountry, neighbouringCountries);
      }
   }
}

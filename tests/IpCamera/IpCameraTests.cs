using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Camera.ComponentContracts;
using Camera.Settings2;
using CameraComponents.FrameGrabber;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlReaders;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.ImageUrlTesters;
using CameraComponents.FrameGrabber.WorkingImageUrlRetriever.IpCameraXmlReader;
using Xunit;

namespace Tests.IpCamera
{
	/// <summary>
	/// A Camera of an IP camera finds a working command for it and captures. The HTTP commands
	/// (JPEG, MJPEG) are tested with hidden strings (URL format, content types) that the
	/// stand-in string table only gives as tokens, so they never pass here; the RTSP commands of
	/// the same cameras do.
	/// </summary>
	public class IpCameraTests
	{
		static readonly TimeSpan Wait = IpCameras.Wait;

		static void RunCamera(IIPCameraCaptureSettings capture, Action<IpCameras.Events> check)
		{
			var settings = SettingsFactory.Instance.CreateCameraSettings();
			settings.CaptureSettings = capture;
			using (var camera = new Camera.Camera(settings, new CameraComponents.Factory()))
			using (var frames = camera.CreateRawFrameStream())
			{
				var events = new IpCameras.Events(camera, frames);
				camera.Start();
				check(events);
			}
		}

		[Fact]
		public void ACatalogueCameraIsFoundThroughItsModelAndStreamsAtTheChosenResolution()
		{
			using (var standIn = IpCameras.Start())
			{
				var capture = IpCameras.Settings(standIn, "Acme", "AC-100");
				capture.VideoResolution = new Size(320, 240);
				RunCamera(capture, events =>
				{
					Assert.True(events.Started.WaitOne(Wait) && events.Framed.WaitOne(Wait));
					Assert.Equal(new Size(320, 240), events.FrameSize);
				});
				Assert.Contains("info.cgi", standIn.Commands);
				Assert.Contains("setres.cgi?resolution=320x240", standIn.Commands);
			}
		}

		[Fact]
		public void AVideoServerShowsTheChosenCameraAtTheChosenResolution()
		{
			using (var standIn = IpCameras.Start())
			{
				var settings = SettingsFactory.Instance.CreateCameraSettings();
				var capture = IpCameras.Settings(standIn, "Bolt", "BV-4");
				capture.CameraNumber = "3";
				capture.VideoResolution = new Size(320, 240);
				settings.CaptureSettings = capture;
				var shown = 0;
				using (var camera = new Camera.Camera(settings, new CameraComponents.Factory()))
				using (var frames = camera.CreateRawFrameStream())
				{
					// the stand-in draws camera N as N yellow squares along the top
					frames.NewFrameArrived += (s, e) => shown = Enumerable.Range(0, 4)
						.Select(i => ((Bitmap)e.Frame).GetPixel(16 + i * 24, 16)).Count(pixel => pixel.G > 200 && pixel.B < 100);
					var events = new IpCameras.Events(camera, frames);
					camera.Start();
					Assert.True(events.Started.WaitOne(Wait) && events.Framed.WaitOne(Wait));
					Assert.Equal(new Size(320, 240), events.FrameSize);
					Assert.Equal(3, shown);
				}
			}
		}

		[Fact]
		public void AnOnvifCameraGivesItsStreamAndRefusesAWrongPassword()
		{
			using (var standIn = IpCameras.Start("admin", "s3cret"))
			{
				var capture = IpCameras.Settings(standIn);
				capture.IsOnvifCamera = true;
				capture.VideoResolution = new Size(320, 240);
				RunCamera(capture, events =>
				{
					Assert.True(events.Started.WaitOne(Wait) && events.Framed.WaitOne(Wait));
					Assert.Equal(new Size(320, 240), events.FrameSize);
				});
				Assert.Contains("SetVideoEncoderConfiguration 320x240", standIn.Commands);

				capture.Password = "wrong";
				RunCamera(capture, events =>
				{
					Assert.True(events.Failed.WaitOne(Wait));
					Assert.Equal(CaptureFailureReason.AccessDenied, events.Reason);
				});
			}
		}

		[Fact]
		public void ACameraThatDoesNotAnswerFailsWithItsReason()
		{
			using (var standIn = IpCameras.Start("admin", "s3cret"))
			{
				var capture = IpCameras.Settings(standIn);
				Action<string, CaptureFailureReason> fails = (url, reason) =>
				{
					capture.GenericImageUrl = url;
					RunCamera(capture, events =>
					{
						Assert.True(events.Failed.WaitOne(Wait));
						Assert.Equal(reason, events.Reason);
					});
				};
				fails("nothing.sdp", CaptureFailureReason.HttpResponseInvalid);
				// no RTSP port: no RTSP server can answer there
				capture.RtspPort = 0;
				fails("live.sdp", IpCameras.Unreachable);
				capture.RtspPort = standIn.RtspPort;
				capture.Password = "wrong";
				fails("live.sdp", CaptureFailureReason.AccessDenied);
				standIn.Stop();
				fails("live.sdp", IpCameras.Unreachable);
			}
		}

		[Fact]
		public void TheRetrieverFindsTheWorkingCommandOfEachKindOfCamera()
		{
			using (var standIn = IpCameras.Start())
			{
				Func<IIPCameraCaptureSettings, Tuple<string, VideoFormats>> find = settings =>
				{
					var command = new WorkingImageUrlRetriever().GetWorkingImageUrl(settings);
					return Tuple.Create(command.Command, command.VideoFormat);
				};
				Assert.Equal(Tuple.Create("live.sdp", VideoFormats.H264), find(IpCameras.Settings(standIn, "Acme", "AC-100")));

				// a brand without model: the commands of all its models, the info page's stream first
				Assert.Equal(Tuple.Create("stream1", VideoFormats.Mpeg4), find(IpCameras.Settings(standIn, "Acme")));

				// a video server's camera number picks its own command (old brand name taken as the new)
				var server = IpCameras.Settings(standIn, "BoltVision", "BV-4");
				server.CameraNumber = "2";
				Assert.Equal(Tuple.Create("live.sdp?camera=1", VideoFormats.H264), find(server));

				var generic = IpCameras.Settings(standIn);
				generic.GenericImageUrl = "live.sdp";
				Assert.Equal(Tuple.Create("live.sdp", VideoFormats.H264), find(generic));

				var onvif = IpCameras.Settings(standIn);
				onvif.IsOnvifCamera = true;
				Assert.Equal(Tuple.Create("rtsp://127.0.0.1:" + standIn.RtspPort + "/live.sdp", VideoFormats.H264), find(onvif));

				// a retriever built with its factories finds the same
				var built = new WorkingImageUrlRetriever(ImageUrlSourceFactory.Instance, new ImageUrlTesterFactory());
				Assert.Equal("live.sdp", built.GetWorkingImageUrl(IpCameras.Settings(standIn, "Acme", "AC-100")).Command);
			}
		}

		[Fact]
		public void ACameraNumberOrResolutionThatTheModelDoesNotListLeavesOutTheCommandsThatNeedIt()
		{
			using (var standIn = IpCameras.Start())
			{
				Func<string, Size?, Tuple<string, VideoFormats>> find = (cameraNumber, resolution) =>
				{
					var settings = IpCameras.Settings(standIn, "Bolt", "BV-4");
					settings.CameraNumber = cameraNumber;
					settings.VideoResolution = resolution;
					var command = new WorkingImageUrlRetriever().GetWorkingImageUrl(settings);
					return Tuple.Create(command.Command, command.VideoFormat);
				};
				// the video server has four cameras: a fifth has no command of its own
				Assert.Equal(Tuple.Create("live.sdp", VideoFormats.H264), find("5", null));
				Assert.Equal(Tuple.Create("live.sdp", VideoFormats.H264), find("5", new Size(320, 240)));
				// a size it does not list is left out of the camera's command
				Assert.Equal(Tuple.Create("live.sdp?camera=1&resolution=", VideoFormats.H264), find("2", new Size(800, 600)));
			}

			// a model that lists neither camera numbers nor sizes
			var reader = new XmlImageUrlReader(new IpCameraXmlData
			{
				ModelName = "X-1",
				H264CustomCmd = "live.sdp?resolution=[DIMENSION]",
				H264DefaultCmd = new List<string> { "live.sdp" }
			});
			var capture = SettingsFactory.Instance.CreateIPCameraCaptureSettings();
			capture.CameraNumber = "2";
			Assert.Equal(new[] { "live.sdp" }, reader.ReadImageUrls(capture).Select(command => command.Command));
			capture.CameraNumber = null;
			capture.VideoResolution = new Size(320, 240);
			Assert.Equal(new[] { "live.sdp?resolution=", "live.sdp" }, reader.ReadImageUrls(capture).Select(command => command.Command));
		}
	}
}

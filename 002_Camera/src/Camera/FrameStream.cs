/*
 * Hands each frame given to HandleFrame to NewFrameArrived subscribers until Dispose sets a
 * volatile flag; after that, incoming frames are disposed instead of raised.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq.Expressions;
using DirectShowLib;
using MediaInputDeviceUtilities;
using SettingsContract;

namespace Camera
{
	public class FrameStream : IFrameStream, IDisposable
	{
		private volatile bool _isDisposed;

		internal bool IsDisposed
		{
			get { return _isDisposed; }
			private set { _isDisposed = value; }
		}

		public event EventHandler<NewFrameArrivedEventArgs> NewFrameArrived;

		internal void HandleFrame(Image frame)
		{
			if (IsDisposed)
			{
				frame.Dispose();
				return;
			}
			RaiseNewFrameArrivedEvent(frame);
		}

		private void RaiseNewFrameArrivedEvent(Image frame)
		{
			// With no subscriber attached, the frame is neither raised nor disposed here.
			if (NewFrameArrived != null)
				NewFrameArrived(this, new NewFrameArrivedEventArgs(frame));
		}

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}

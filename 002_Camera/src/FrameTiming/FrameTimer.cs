/*
 * Provides a polled frame-rate gate. A repeating timer sets a flag on each tick, and Elapsed()
 * reports true once per tick and then clears the flag. Ticks that pass between two polls therefore
 * collapse into a single true.
 */
using System;
using System.Timers;

namespace FrameTiming
{
	class FrameTimer : IDisposable
	{
		#region Variables

		bool isElapsed;
		readonly System.Timers.Timer timer;
		
		#endregion Variables

		#region Constructor

		public FrameTimer(int framesPerSecond)
		{
			timer = new System.Timers.Timer
						{
							AutoReset = true,
							Interval = 1000/ framesPerSecond
						};

			timer.Elapsed += timer_Elapsed;
			timer.Start();
		}

		#endregion
	
		#region Methods

		#region Private

		void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			isElapsed = true;
		}

		#endregion

		#region Internal

		public bool Elapsed()
		{
			if (!isElapsed)
				return false;

			isElapsed = false;
			return true;
		}

		#endregion

		#region Implementation of IDisposable
		public void Dispose()
		{
			timer.Elapsed -= timer_Elapsed;
			timer.Stop();
			timer.Dispose();
		}
		#endregion Methods

		#endregion
	}
}

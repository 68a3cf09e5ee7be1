/*
 * Wraps a caught exception so an error event can pass it on to its subscribers.
 */
using System;

namespace CameraComponents
{
   public class AudioAlarmErrorOccurredEventArgs : EventArgs
   {
      public Exception Exception { get; private set; }

      public AudioAlarmErrorOccurredEventArgs(Exception ex)
      {
         this.Exception = ex;
      }
   }
}

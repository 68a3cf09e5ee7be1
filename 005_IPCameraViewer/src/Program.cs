using System;
using System.Windows.Forms;

namespace IPCameraViewer
{
	static class Program
	{
		/// <summary>
		/// Each argument is one camera: a webcam's device path, or an ONVIF IP camera's address
		/// ("host" or "host:port") or stream URL ("http://..." or "rtsp://...").
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(args));
		}
	}
}

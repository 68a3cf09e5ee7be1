using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Camera;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace FrameBroadcasting
{
    /// <summary>
    /// Serves the camera's frames at http://BroadcastingIpAddress:Port to any number of viewers as
    /// an MJPEG stream. Listening starts on a background thread: a taken port is left for the next
    /// one up, and the address follows the machine's when the configured one is not (or no longer)
    /// the machine's.
    /// </summary>
    public sealed class FrameBroadcaster : IFrameBroadcaster
    {
        private const string URL_FORMAT = "http://{0}:{1}";

        private readonly object _syncRoot = new object();
        private readonly Dictionary<BroadcastClientInfo, BroadcastViewer> _viewers = new Dictionary<BroadcastClientInfo, BroadcastViewer>();
        private IBroadcastingSettings _settings;
        private TcpListener _listener;
        private Thread _thread;
        private bool _stopping;
        private string _ipAddress;
        private int _port;

        public FrameBroadcaster(IBroadcastingSettings settings)
        {
            _settings = settings;
        }

        public event EventHandler BroadcastingStarted;
        public event EventHandler BroadcastingStopped;
        public event EventHandler<BroadcastingFailedEventArgs> BroadcastingFailed;
        public event EventHandler<BroadcastingPortSwitchedEventArgs> BroadcastingPortSwitched;
        public event EventHandler<BroadcastingIPAddressChangedEventArgs> BroadcastingIpAddressChanged;

        /// <summary>
        /// A new address alone is taken over while broadcasting: the stream moves to it at once.
        /// Whoever sets it reports the change, so no event is raised here.
        /// </summary>
        public IBroadcastingSettings Settings
        {
            get { return _settings; }
            set
            {
                _settings = value;
                string ipAddress;
                lock (_syncRoot)
                {
                    if (_listener == null) return;
                    ipAddress = _ipAddress;
                }
                if (value.BroadcastingIpAddress != ipAddress) ListenAt(value.BroadcastingIpAddress);
            }
        }

        /// <summary>
        /// The configured port is tried first, then up to maxRetries ports above it, one at a time.
        /// BroadcastingStarted follows when one is listening, BroadcastingFailed when none is.
        /// </summary>
        public void StartBroadcasting(int maxRetries)
        {
            var thread = new Thread(() => Broadcast(maxRetries)) { IsBackground = true, Name = "FrameBroadcaster" };
            lock (_syncRoot)
            {
                _stopping = false;
                _thread = thread;
            }
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            thread.Start();
        }

        /// <summary>
        /// Stops listening, ends every viewer's stream and raises BroadcastingStopped once the
        /// listening thread has ended.
        /// </summary>
        public void StopBroadcasting()
        {
            Thread thread;
            lock (_syncRoot)
            {
                _stopping = true;
                StopListening();
                thread = _thread;
                _thread = null;
            }
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;

            if (thread != null && thread != Thread.CurrentThread) thread.Join();

            if (BroadcastingStopped != null) BroadcastingStopped(this, EventArgs.Empty);
        }

        /// <summary>
        /// The frame is encoded once, here, and the same JPEG goes to every viewer; the caller may
        /// dispose the frame as soon as this returns.
        /// </summary>
        public void BroadcastFrame(Image frame)
        {
            BroadcastViewer[] viewers;
            lock (_syncRoot)
            {
                if (_viewers.Count == 0) return;
                viewers = _viewers.Values.ToArray();
            }

            byte[] jpeg;
            using (var memoryStream = new MemoryStream())
            {
                frame.Save(memoryStream, ImageFormat.Jpeg);
                jpeg = memoryStream.ToArray();
            }

            foreach (var viewer in viewers) viewer.Post(jpeg);
        }

        public IEnumerable<BroadcastViewerInfo> GetActiveBroadcastViewers()
        {
            lock (_syncRoot)
            {
                return _viewers.Keys.Select(client => new BroadcastViewerInfo(client.IPAddress, client.Port, client.DnsName)).ToList();
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _stopping = true;
                StopListening();
            }
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        }

        /// <summary>
        /// Takes in a viewer that has asked for the stream, unless listening has ended.
        /// </summary>
        internal bool Join(BroadcastViewer viewer)
        {
            lock (_syncRoot)
            {
                if (_listener == null) return false;
                _viewers[viewer.ClientInfo] = viewer;
                return true;
            }
        }

        internal void Leave(BroadcastViewer viewer)
        {
            lock (_syncRoot)
            {
                BroadcastViewer current;
                if (_viewers.TryGetValue(viewer.ClientInfo, out current) && current == viewer) _viewers.Remove(viewer.ClientInfo);
            }
        }

        private void Broadcast(int maxRetries)
        {
            if (!Listen(maxRetries)) return;

            if (BroadcastingStarted != null) BroadcastingStarted(this, EventArgs.Empty);

            AcceptViewers();
        }

        private bool Listen(int maxRetries)
        {
            var ipAddress = GetMachineIpAddress(_settings.BroadcastingIpAddress);
            if (ipAddress != _settings.BroadcastingIpAddress) RaiseIpAddressChanged(ipAddress, _settings.Port);

            var port = _settings.Port;
            for (var retry = 0; ; retry++)
            {
                try
                {
                    lock (_syncRoot)
                    {
                        if (_stopping) return false;
                        _listener = OpenListener(ipAddress, port);
                        _ipAddress = ipAddress;
                        _port = port;
                    }
                    break;
                }
                catch (BroadcastingOperationFailedException e)
                {
                    if (retry >= maxRetries)
                    {
                        RaiseFailed(e.Message);
                        return false;
                    }
                    port++;
                }
            }

            if (port != _settings.Port && BroadcastingPortSwitched != null) BroadcastingPortSwitched(this, new BroadcastingPortSwitchedEventArgs(port));
            return true;
        }

        /// <summary>
        /// Each viewer is served on its own thread. When the listener is replaced for a new
        /// address the loop goes on with the new one; when listening ends the loop ends.
        /// </summary>
        private void AcceptViewers()
        {
            while (true)
            {
                TcpListener listener;
                lock (_syncRoot)
                {
                    listener = _listener;
                }
                if (listener == null) return;

                try
                {
                    new BroadcastViewer(listener.AcceptTcpClient(), this).Start();
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            string ipAddress;
            lock (_syncRoot)
            {
                if (_listener == null) return;
                ipAddress = _ipAddress;
            }

            var machineIpAddress = GetMachineIpAddress(ipAddress);
            if (machineIpAddress == ipAddress) return;

            if (ListenAt(machineIpAddress)) RaiseIpAddressChanged(machineIpAddress, _port);
        }

        /// <summary>
        /// Moves the listener to another address on the same port. If that fails broadcasting
        /// ends with BroadcastingFailed.
        /// </summary>
        private bool ListenAt(string ipAddress)
        {
            BroadcastingOperationFailedException failure;
            lock (_syncRoot)
            {
                if (_listener == null) return false;
                _listener.Stop();
                try
                {
                    _listener = OpenListener(ipAddress, _port);
                    _ipAddress = ipAddress;
                    return true;
                }
                catch (BroadcastingOperationFailedException e)
                {
                    StopListening();
                    failure = e;
                }
            }
            RaiseFailed(failure.Message);
            return false;
        }

        private static TcpListener OpenListener(string ipAddress, int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Parse(ipAddress), port);
                listener.Start();
                return listener;
            }
            catch (Exception e)
            {
                if (!(e is SocketException || e is FormatException || e is ArgumentException)) throw;
                throw new BroadcastingOperationFailedException(string.Format(CultureInfo.InvariantCulture, URL_FORMAT, ipAddress, port) + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// Must be called holding _syncRoot.
        /// </summary>
        private void StopListening()
        {
            if (_listener != null) _listener.Stop();
            _listener = null;

            foreach (var viewer in _viewers.Values) viewer.Close();
            _viewers.Clear();
        }

        /// <summary>
        /// The configured address when it is one of the machine's (loopback included); otherwise
        /// the machine's first IPv4 address on a working network, or loopback when there is none.
        /// </summary>
        private static string GetMachineIpAddress(string configuredIpAddress)
        {
            IPAddress configured;
            if (IPAddress.TryParse(configuredIpAddress, out configured) &&
                (IPAddress.IsLoopback(configured) || configured.Equals(IPAddress.Any) || GetMachineAddresses().Contains(configured)))
                return configuredIpAddress;

            var machineAddress = GetMachineAddresses().FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address));
            return (machineAddress ?? IPAddress.Loopback).ToString();
        }

        private static IEnumerable<IPAddress> GetMachineAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicastAddress => unicastAddress.Address)
                .ToList();
        }

        private void RaiseIpAddressChanged(string ipAddress, int port)
        {
            if (BroadcastingIpAddressChanged != null)
                BroadcastingIpAddressChanged(this, new BroadcastingIPAddressChangedEventArgs(ipAddress, string.Format(CultureInfo.InvariantCulture, URL_FORMAT, ipAddress, port)));
        }

        private void RaiseFailed(string message)
        {
            if (BroadcastingFailed != null) BroadcastingFailed(this, new BroadcastingFailedEventArgs(message));
        }
    }
}

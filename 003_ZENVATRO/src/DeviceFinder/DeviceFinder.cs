/*
 * Listens on UDP port 4242 for device datagrams and builds a table of devices keyed by sender IP.
 * The DeviceIpListener constructor starts a background thread that receives one datagram every 100
 * ms or so. It records a packet only if it is at least 198 bytes long and its 64-byte field at
 * offset 128 starts with "ODTC". Close stops the loop, closes the socket so a blocked Receive
 * returns with an exception, and then waits for the thread to finish.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceFinder {
    public class DeviceInfo {
        public string IP = "";
        public string DevId = "";
        public string MAC = "";
        public bool Listed;
    }

    public class DeviceList {
        public Dictionary<string, DeviceInfo> DevList;
        /// <summary>
        /// Set to true whenever a new IP is added; nothing here resets it.
        /// </summary>
        public bool IsChanged;

        public DeviceList() {
            DevList = new Dictionary<string, DeviceInfo>();
        }
    }

    class DeviceIpListener {

        UdpClient IpListener;
        IPEndPoint DeviceBroadcastEndPoint;
        bool Run;
        ThreadStart threadDelegate;
        Thread ListenThread;
        public DeviceList DevList;

        public DeviceIpListener() {
            DevList = new DeviceList();
            DeviceBroadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, 0);
            IpListener = new UdpClient(4242);
            Run = true;
            threadDelegate = new ThreadStart(ThreadProc);
            ListenThread = new Thread(threadDelegate);
            ListenThread.IsBackground = true;
            ListenThread.Start();
        }

        public void Close() {
            Run = false;
            if (IpListener != null)
                IpListener.Close();
            if (ListenThread != null)
                while (ListenThread.IsAlive)
                    Thread.Sleep(5);
        }

        public void ListenForDevice() {
            try {
                byte[] rx = IpListener.Receive(ref DeviceBroadcastEndPoint);
                DeviceInfo di = new DeviceInfo();
                di.IP = DeviceBroadcastEndPoint.Address.ToString();
                // 198 is 128 plus 64 id bytes plus 6 MAC bytes, so every index read below stays in
                // range.
                if (rx.Length >= 198) {
                    try {
                        di.DevId = Encoding.UTF8.GetString(rx, 128, 64);
                        if (!di.DevId.StartsWith("ODTC")) return;
                        int i = di.DevId.IndexOf('\0');
                        // The check i > 0 leaves the id unchanged when it has no NUL, or when it
                        // starts with one.
                        if (i > 0) di.DevId = di.DevId.Substring(0, i);
                    }
                    catch (Exception exc ) {
                    }
                    for (int j = 192; j < 198; j++) {
                        di.MAC += rx[j].ToString("X2");
                    }
                    // Other threads that lock the same DevList object can read the table safely.
                    lock (DevList) {
                        // The first packet from an IP wins, and later packets from it never update
                        // its entry.
                        if (!DevList.DevList.ContainsKey(di.IP)) {
                            DevList.DevList.Add(di.IP, di);
                            DevList.IsChanged = true;
                        }
                    }
                }
            }
            catch (Exception exc) {
            }
        }

        private void ThreadProc() {
            while (Run) {
                Thread.Sleep(100);
                ListenForDevice();
            }
        }
    }
}

/*
 * Keeps the network settings stored in the project and runs a Modbus/TCP server. Adapter values
 * are read from a non-loopback adapter, preferring one that is up, while the setters change only
 * the stored strings. StartNewTcpListener opens a listener on a background accept thread. Each
 * client gets its own thread, which reads MBAP frames and passes them to
 * DeviceVariables.ModbusTcpAnswer under one shared lock. StopTcpListener closes the listener and
 * every client, then waits for the accept thread to end.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace SELVETIX.Variables
{
    /// <summary>
    /// Сетевой адаптер прибора: настройки сети (IP, маска, шлюз, DHCP, MAC, TCP порт), которые
    /// хранятся в проекте, и сервер Modbus/TCP на заданном порту. Адрес машины, на которой работает
    /// программа, не меняется: значения хранятся, адаптер только читается.
    /// </summary>
    public class EthernetClass
    {
        /// <summary>
        /// Parent builds the reply to each Modbus/TCP frame.
        /// </summary>
        private DeviceVariables Parent;
        /// <summary>
        /// An empty string means the value is not known yet. RefreshAdapterSettings fills pIP and
        /// pMAC only while they are empty, or when DHCP is on.
        /// </summary>
        private string pIP = "";
        private string pMask = "";
        private string pGateway = "";
        private string pMAC = "";
        /// <summary>
        /// 502 is the standard Modbus/TCP port.
        /// </summary>
        private int pPort = 502;

        /// <summary>
        /// A non-null Listener means the server is running. The Port setter relies on this to
        /// decide whether to restart it.
        /// </summary>
        private TcpListener Listener;
        private Thread ListenThread;
        /// <summary>
        /// Clients is used by the accept thread, by every client thread and by StopTcpListener,
        /// always under its SyncRoot.
        /// </summary>
        private ArrayList Clients = new ArrayList();
        /// <summary>
        /// Запросы всех клиентов обрабатываются по одному
        /// </summary>
        private object AnswerLock = new object();

        /// <summary>
        /// Есть связь (адаптер в рабочем состоянии)
        /// </summary>
        public bool Alive;
        /// <summary>
        /// Получение адреса: 0 - вручную, 1 - DHCP
        /// </summary>
        public int DHCPenable;

        public string IP_adress { get { return pIP; } }
        public string Subnet_mask { get { return pMask; } }
        public string Gateway { get { return pGateway; } }
        public string MACaddress { get { return pMAC; } }

        /// <summary>
        /// TCP порт сервера Modbus/TCP. Работающий сервер переходит на новый порт.
        /// </summary>
        public int Port
        {
            get { return pPort; }
            set
            {
                // Setting the port to its current value causes no restart.
                if (pPort == value) return;
                pPort = value;
                // A stopped server is not started here. The new port takes effect on the next
                // StartNewTcpListener.
                if (Listener != null)
                {
                    StopTcpListener();
                    StartNewTcpListener();
                }
            }
        }

        public EthernetClass(DeviceVariables Parent)
        {
            this.Parent = Parent;
            // DHCPenable is still 0 here, but pIP is empty, so the first read fills IP, mask,
            // gateway and MAC from the adapter.
            RefreshAdapterSettings();
        }

        #region Настройки адаптера
        /// <summary>
        /// Читает состояние адаптера. При DHCP адрес, маска и шлюз берутся те, что получил адаптер;
        /// при ручной настройке остаются заданные.
        /// </summary>
        /// <returns>True - адаптер найден</returns>
        public bool RefreshAdapterSettings()
        {
            NetworkInterface Adapter = null;
            try
            {
                // The first non-loopback adapter is kept unless it is not up and a later one is.
                // For example, eth0 down, wlan up, eth1 up selects wlan.
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    if (Adapter == null || (Adapter.OperationalStatus != OperationalStatus.Up && ni.OperationalStatus == OperationalStatus.Up)) Adapter = ni;
                }
            }
            catch
            {
            }
            // Failed enumeration also leaves Adapter null, which marks the link as not alive.
            if (Adapter == null)
            {
                Alive = false;
                return false;
            }
            Alive = Adapter.OperationalStatus == OperationalStatus.Up;
            // The hardware MAC is taken only when none is stored, so a value set through
            // setMACaddress is kept. Only 6-byte addresses are used.
            if (pMAC == "")
            {
                byte[] mac = Adapter.GetPhysicalAddress().GetAddressBytes();
                if (mac.Length == 6) pMAC = MacToStr(mac);
            }
            // With manual settings and a stored IP, the stored address, mask and gateway are left
            // unchanged.
            if (DHCPenable == 1 || pIP == "")
            {
                try
                {
                    IPInterfaceProperties Prop = Adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation ua in Prop.UnicastAddresses)
                    {
                        // The first IPv4 address is used and IPv6 entries are skipped. The mask is
                        // empty when the address carries none.
                        if (ua.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                        pIP = ua.Address.ToString();
                        pMask = ua.IPv4Mask != null ? ua.IPv4Mask.ToString() : "";
                        break;
                    }
                    // The gateway is cleared first, so it stays empty when the adapter has no IPv4
                    // gateway.
                    pGateway = "";
                    foreach (GatewayIPAddressInformation ga in Prop.GatewayAddresses)
                    {
                        if (ga.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                        pGateway = ga.Address.ToString();
                        break;
                    }
                }
                catch
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Переподключение адаптера (DHCP): настройки читаются заново
        /// </summary>
        public void RebindAdapter()
        {
            RefreshAdapterSettings();
        }

        /// <summary>
        /// Задаёт адрес, маску и шлюз адаптера
        /// </summary>
        public void setAdapterSettings(string IP, string Mask, string Gateway)
        {
            // Only the stored fields change. The machine's adapter is never written.
            pIP = IP;
            pMask = Mask;
            pGateway = Gateway;
        }

        public void setEnableDHCP(byte Val, bool Apply)
        {
            DHCPenable = Val;
            if (!Apply) return;
            // With DHCP on, IP, mask and gateway are replaced by the adapter's current values.
            // Otherwise the current stored values are stored again.
            if (DHCPenable == 1) RebindAdapter();
            else setAdapterSettings(pIP, pMask, pGateway);
        }

        public void setMACaddress(byte[] Mac, bool Apply)
        {
            pMAC = MacToStr(Mac);
        }

        public void setIPaddress(string IP, bool Apply)
        {
            pIP = IP;
            if (Apply) setAdapterSettings(pIP, pMask, pGateway);
        }

        public void setSubnetMask(string Mask, bool Apply)
        {
            pMask = Mask;
            if (Apply) setAdapterSettings(pIP, pMask, pGateway);
        }

        public void setGateway(string Gateway, bool Apply)
        {
            pGateway = Gateway;
            if (Apply) setAdapterSettings(pIP, pMask, pGateway);
        }

        /// <summary>
        /// MAC в виде, который строит DeviceVariables.Set_MACaddress: "00.30.218.x.x.x"
        /// </summary>
        private static string MacToStr(byte[] Mac)
        {
            // The first byte is padded to at least two digits and the rest are plain decimal. For
            // example, {5, 16, 200} gives "05.16.200".
            string s = Mac[0].ToString("00");
            for (int i = 1; i < Mac.Length; i++) s += "." + Mac[i].ToString();
            return s;
        }
        #endregion

        #region Сервер Modbus/TCP
        /// <summary>
        /// Запускает сервер Modbus/TCP на порту Port (прежний сервер закрывается)
        /// </summary>
        public void StartNewTcpListener()
        {
            // The previous server is stopped first, so its port is free for the new listener.
            StopTcpListener();
            try
            {
                Listener = new TcpListener(IPAddress.Any, pPort);
                Listener.Start();
            }
            catch (Exception e)
            {
                // On failure Listener stays null and no accept thread is started.
                Listener = null;
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Сервер Modbus/TCP не запущен (порт " + pPort.ToString() + "). " + e.Message, 0));
                return;
            }
            ListenThread = new Thread(new ParameterizedThreadStart(ListenWork));
            ListenThread.IsBackground = true;
            // The thread gets the listener as its argument, so it keeps its own reference after
            // StopTcpListener clears the field.
            ListenThread.Start(Listener);
        }

        /// <summary>
        /// Останавливает сервер и закрывает соединения клиентов
        /// </summary>
        /// <returns>True - сервер остановлен</returns>
        public bool StopTcpListener()
        {
            // The field is cleared before stopping, so the Port setter sees the server as stopped
            // from then on.
            TcpListener L = Listener;
            Listener = null;
            try
            {
                // Stopping the listener makes a blocked AcceptTcpClient throw, which ends
                // ListenWork.
                if (L != null) L.Stop();
                lock (Clients.SyncRoot)
                {
                    // Closing each client makes its pending read fail. Its thread then ends, and
                    // its finally block removes it from a list that may already be empty.
                    foreach (TcpClient c in Clients) c.Close();
                    Clients.Clear();
                }
                // The wait for the accept thread lasts up to 5 s. On timeout false is returned and
                // ListenThread is kept.
                if (ListenThread != null && !ListenThread.Join(5000)) return false;
                ListenThread = null;
            }
            catch (Exception e)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка останова сервера Modbus/TCP. " + e.Message, 0));
                return false;
            }
            return true;
        }

        private void ListenWork(object State)
        {
            TcpListener L = (TcpListener)State;
            while (true)
            {
                TcpClient Client;
                try
                {
                    Client = L.AcceptTcpClient();
                }
                catch
                {
                    return; // сервер остановлен
                }
                lock (Clients.SyncRoot)
                {
                    Clients.Add(Client);
                }
                // Each client is served on its own background thread, so open connections do not
                // keep the process alive.
                Thread t = new Thread(new ParameterizedThreadStart(ClientWork));
                t.IsBackground = true;
                t.Start(Client);
            }
        }

        /// <summary>
        /// Обмен с клиентом: заголовок MBAP (7 байт), длина в байтах 4-5 считает байт адреса и PDU;
        /// каждый кадр целиком отвечает DeviceVariables.ModbusTcpAnswer
        /// </summary>
        private void ClientWork(object State)
        {
            TcpClient Client = (TcpClient)State;
            try
            {
                NetworkStream Stream = Client.GetStream();
                byte[] Head = new byte[7];
                while (ReadAll(Stream, Head, 0, 7))
                {
                    // The length is big-endian in bytes 4-5 and includes the unit byte already
                    // read. Len 6 gives a 12-byte frame with 5 more bytes to read. A length below
                    // 2 or above 254 closes the connection.
                    int Len = (Head[4] << 8) | Head[5];
                    if (Len < 2 || Len > 254) break;
                    byte[] Frame = new byte[6 + Len];
                    Array.Copy(Head, Frame, 7);
                    if (!ReadAll(Stream, Frame, 7, Len - 1)) break;
                    byte[] Answer;
                    // AnswerLock makes requests from all clients reach ModbusTcpAnswer one at a
                    // time.
                    lock (AnswerLock)
                    {
                        Answer = Parent.ModbusTcpAnswer(Frame);
                    }
                    Stream.Write(Answer, 0, Answer.Length);
                }
            }
            catch
            {
            }
            finally
            {
                // The client is removed and closed whether it disconnected, sent a bad length or
                // caused an exception.
                lock (Clients.SyncRoot)
                {
                    Clients.Remove(Client);
                }
                Client.Close();
            }
        }

        private static bool ReadAll(NetworkStream Stream, byte[] Buf, int Offset, int Count)
        {
            while (Count > 0)
            {
                // Read may return fewer bytes than requested, so the loop continues until Count
                // bytes have arrived. A result of 0 means the peer closed the connection, and
                // false is returned.
                int n = Stream.Read(Buf, Offset, Count);
                if (n <= 0) return false;
                Offset += n;
                Count -= n;
            }
            return true;
        }
        #endregion
    }
}

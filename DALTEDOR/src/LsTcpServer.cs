/*
 * Accepts gateway connections on a TCP port, registers itself as global.Instance.LS and keeps
 * every accepted socket in a list guarded by a lock. Each connection reads asynchronously, cuts
 * the incoming text into lines and hands each non-empty line to prData. prData dispatches on the
 * first '^'-separated field to windowAndViewManager. The outgoing methods build '^'-separated
 * messages that send writes to each client from a copy of the list, so a failing socket can be
 * removed during the loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VideoOS.Platform;
using DALTEDOR.Global;

namespace DALTEDOR
{
    /// <summary>
    /// TCP server for the logic server (gateway). Lines are UTF-8, end in CRLF and hold fields
    /// separated by '^'. Every line sent goes to all connected gateways.
    /// </summary>
    public class LsTcpServer
    {
        private DALTEDORDefinition m_pDALTEDOR = null;
        private Socket m_pListener = null;
        private List<Socket> m_lClients = new List<Socket>();

        //Constructor
        public LsTcpServer(DALTEDORDefinition pDALTEDOR, int iPort)
        {
            m_pDALTEDOR = pDALTEDOR;
            // The instance is registered before binding, so other code reaches it even when
            // binding fails and nothing is ever accepted.
            global.Instance.LS = this;

            try
            {
                m_pListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_pListener.Bind(new IPEndPoint(IPAddress.Any, iPort));
                // The backlog allows 10 pending connections; only one accept is outstanding at a
                // time, and each AcceptCallback starts the next one.
                m_pListener.Listen(10);
                m_pListener.BeginAccept(new AsyncCallback(AcceptCallback), m_pListener);
            }
            catch (Exception e)
            {
                global.Instance.addToErrorLog("LsTcpServer: " + e);
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            Socket listener = (Socket)ar.AsyncState;
            try
            {
                Socket handler = listener.EndAccept(ar);
                lock (m_lClients)
                    m_lClients.Add(handler);

                // A connected gateway allows the window positions to be sent.
                global.Instance.bStartMatrix = true;
                global.Instance.addToLog("LogicServer connected: " + handler.RemoteEndPoint);

                StateObject state = new StateObject();
                state.workSocket = handler;
                // Each client gets its own StateObject, so the receive buffer and the unfinished
                // line are never shared between connections.
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);

                listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
            }
            catch (ObjectDisposedException)
            {
                // listener closed by shutdown
            }
            catch (Exception e)
            {
                global.Instance.addToErrorLog("LsTcpServer->AcceptCallback: " + e);
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;
            try
            {
                int bytesRead = handler.EndReceive(ar);
                // Zero bytes means the peer closed its side of the connection.
                if (bytesRead <= 0)
                {
                    removeClient(handler);
                    return;
                }

                state.sb.Append(Encoding.UTF8.GetString(state.buffer, 0, bytesRead));

                // Every complete line is handled; the rest waits for the next read.
                string content = state.sb.ToString();
                int iEnd;
                // Example: buffered text "X\r\nV^ab" gives the line "X" to prData and keeps "V^ab"
                // for the next read; an empty line between two line ends is skipped.
                while ((iEnd = content.IndexOf('\n')) >= 0)
                {
                    string line = content.Substring(0, iEnd).TrimEnd('\r');
                    content = content.Substring(iEnd + 1);
                    if (line != "")
                        prData(line);
                }
                state.sb.Clear();
                state.sb.Append(content);

                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                global.Instance.addToErrorLog("LsTcpServer->ReadCallback: " + e);
                // Any other read error drops the client, so send no longer writes to it.
                removeClient(handler);
            }
        }

        /// <summary>
        /// Remove and Close both tolerate a socket that is already removed or closed, so read
        /// errors, send and shutdown may all reach this for the same client.
        /// </summary>
        private void removeClient(Socket handler)
        {
            lock (m_lClients)
                m_lClients.Remove(handler);
            try
            {
                handler.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// V^view, A^cameras, Q^quad alarm, R^alarm view, X closes the alarm windows.
        /// </summary>
        public void prData(string sData)
        {
            global.Instance.addToLog("LogicServer RX: " + sData);
            try
            {
                // Example: "Q^3,4^name^1^2^5" gives cameras 3 and 4, "name", true, 2 and 5 to
                // buildQuadAlarmWindows.
                string[] fields = sData.Split('^');
                // Missing fields or non-numeric numbers throw inside the switch; the catch below
                // logs them and the line is dropped.
                switch (fields[0])
                {
                    case "V":
                        // V passes everything after its first two characters, so the view text may
                        // itself contain '^'.
                        windowAndViewManager.Instance.checkView(sData.Substring(2));
                        break;
                    case "A":
                        windowAndViewManager.Instance.buildAlarmCamsWindows(fields[1].Split(','));
                        break;
                    case "Q":
                        windowAndViewManager.Instance.buildQuadAlarmWindows(fields[1].Split(','), fields[2], fields[3] == "1", Convert.ToInt32(fields[4]), Convert.ToInt32(fields[5]));
                        break;
                    case "R":
                        windowAndViewManager.Instance.buildAlarmViewWindow(fields[1], fields[2], Convert.ToInt32(fields[3]));
                        break;
                    case "X":
                        windowAndViewManager.Instance.closeAlarmWindows();
                        break;
                    default:
                        global.Instance.addToLog("LogicServer: unknown command ignored: " + sData);
                        break;
                }
            }
            catch (Exception e)
            {
                global.Instance.addToErrorLog("LsTcpServer->prData(" + sData + "): " + e);
            }
        }

        public void send(string msg)
        {
            // The CRLF line end is added here, so callers pass the message without one.
            byte[] data = Encoding.UTF8.GetBytes(msg + "\r\n");
            global.Instance.addToLog("LogicServer TX: " + msg);

            List<Socket> clients;
            lock (m_lClients)
                clients = new List<Socket>(m_lClients);

            foreach (Socket client in clients)
            {
                try
                {
                    client.Send(data);
                }
                catch (Exception e)
                {
                    global.Instance.addToErrorLog("LsTcpServer->send: " + e);
                    removeClient(client);
                }
            }
        }

        // K^<camera id>, "0" for none
        public void CurrentCamera(string sCameraId)
        {
            // An empty id goes out as "0"; a null id is concatenated as nothing and gives "K^".
            send("K^" + (sCameraId == "" ? "0" : sCameraId));
        }

        // F^<window>^<view>^<field from 1>
        public void CurrentMonitor()
        {
            // Nothing is sent until both an active window and an active layout are known.
            if (global.Instance.ActiveWindow == null || global.Instance.ActiveLayout == null)
                return;

            // The field index is kept from zero and sent from one: window "W1", layout "L" and
            // index 2 give "F^W1^L^3".
            send("F^" + global.Instance.ActiveWindow.Name + "^" + global.Instance.ActiveLayout.Name + "^" + (global.Instance.ActiveFieldIndex + 1));
        }

        // F^<window>^<view>^<field from 1>^<camera id>
        public void CurrentMonitor(string sCameraId)
        {
            if (global.Instance.ActiveWindow == null || global.Instance.ActiveLayout == null)
                return;

            send("F^" + global.Instance.ActiveWindow.Name + "^" + global.Instance.ActiveLayout.Name + "^" + (global.Instance.ActiveFieldIndex + 1) + "^" + sCameraId);
        }

        /// <summary>
        /// M^^<view>^x^y^width^height for every open floating window, the view name escaped as
        /// in the close message of windowAndViewManager.
        /// </summary>
        public void sendOpenWindowsSize()
        {
            foreach (Item window in Configuration.Instance.GetItemsByKind(Kind.Window))
            {
                // The main window is no floating window.
                if (window.Name == "Hauptfenster" || window.Name == "Main window")
                    continue;
                // Only windows with a stored Location.X and at least one child view are reported.
                if (!window.Properties.ContainsKey("Location.X") || window.HasChildren == HasChildren.No)
                    continue;

                foreach (Item view in window.GetChildren())
                {
                    // One message per view, each with the window's geometry; EscapeDataString
                    // turns a '^' or space in the name into %5E or %20, so the name cannot break
                    // the field split.
                    send("M^^" + Uri.EscapeDataString(view.Name) + "^" + window.Properties["Location.X"] + "^" + window.Properties["Location.Y"] + "^" + window.Properties["Size.Width"] + "^" + window.Properties["Size.Height"]);
                }
            }
        }

        public void shutdown()
        {
            try
            {
                // Closing the listener completes the pending accept; EndAccept then throws
                // ObjectDisposedException, which AcceptCallback ignores.
                if (m_pListener != null)
                    m_pListener.Close();
                m_pListener = null;

                List<Socket> clients;
                // Clients are closed from a copy because removeClient also takes them out of the
                // list.
                lock (m_lClients)
                    clients = new List<Socket>(m_lClients);
                foreach (Socket client in clients)
                    removeClient(client);
            }
            catch (Exception e)
            {
                global.Instance.addToErrorLog("LsTcpServer->shutdown: " + e);
            }
        }
    }
}

/*
 * Runs a background UDP listener on a configured port and checks each incoming datagram against a
 * SutController. Creating the object binds the socket and starts a thread running listen. That
 * loop polls for data and builds either a hex dump or a colon-separated six-byte string from a
 * fixed offset, which it hands to checkMac. It also sets a global flag when the text contains
 * "SUT50" and logs every accepted packet. shutdown sets the loop flag and closes the socket, and
 * the finalizer calls it too; send reuses the same socket for outgoing ASCII text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DALTEDOR
{
    public class SutLicServer
    {
        /// <summary>
        /// Worker thread that runs listen; created in startNetworkListener and aborted in
        /// closeListener.
        /// </summary>
        private Thread m_ThreadUdp;
        private UdpClient m_pLicUdpListener = null;
        /// <summary>
        /// Each Receive overwrites this with the sender's address and port, so after a packet it
        /// holds the remote end, not the local one.
        /// </summary>
        private IPEndPoint m_pEndPoint = null;
        private IPEndPoint m_pSenderIPEndPoint = null;
        private EndPoint m_pSenderEndPoint = null;
        private int m_iNetworkPort = 0;
        private SutController m_pSutController = null;
        private bool m_bShutdown = false;
        private System.Threading.Timer m_pDemoTimer = null;
        private System.Threading.TimerCallback m_fDemoTimerFunction = null;

        //Constructor
        public SutLicServer( SutController pSutController, int iPort )
        {
            m_pSutController = pSutController;
            m_iNetworkPort = iPort;

            // Listening starts as soon as the object exists; a bind failure is only logged, never
            // thrown to the caller.
            startNetworkListener();
        }

        //Destructor
        ~SutLicServer()
        {
            // Runs on the finalizer thread; shutdown sets the flag and closes the socket so the
            // listen loop can end.
            shutdown();
        }

        public void startNetworkListener()
        {
            try
            {
                // The thread is created first but started only after the socket exists, so if
                // binding throws, the thread is never started and m_pLicUdpListener stays null.
                m_ThreadUdp = new System.Threading.Thread( this.listen );
                // Binds to every IPv4 interface on the configured port; a port already in use
                // raises the SocketException logged below.
                m_pLicUdpListener = new System.Net.Sockets.UdpClient( new System.Net.IPEndPoint( IPAddress.Parse( "0.0.0.0" ), m_iNetworkPort ) );
                m_pEndPoint = new IPEndPoint( IPAddress.Any, m_iNetworkPort );
                m_pSenderIPEndPoint = new IPEndPoint( IPAddress.Any, 0 );
                m_pSenderEndPoint = m_pSenderIPEndPoint;
                m_ThreadUdp.Start();
            }
            catch ( System.Net.Sockets.SocketException e )
            {
                Global.@global.Instance.addToErrorLog( "SocketException: " + e );
            }
            catch ( System.Exception e )
            {
                Global.@global.Instance.addToErrorLog( "Exception: " + e );
            }
        }
        public void closeListener()
        {
            try
            {
                // Abort raises ThreadAbortException inside listen, which resets it and returns;
                // the socket is closed afterwards.
                m_ThreadUdp.Abort();
                if ( m_pLicUdpListener != null )
                {
                    m_pLicUdpListener.Close();
                }
            }
            catch ( Exception e )
            {
                DALTEDOR.Global.@global.Instance.addToErrorLog( "Error in Edit Watcher->closeListener. " + e.ToString() );
            }
        }

        public void send( string sMessage, string sIp, int iPort)
        {
            try
            {
                // ASCII encoding turns any non-ASCII character into '?'.
                Byte[] bSendData = Encoding.ASCII.GetBytes( sMessage );
                // Sends from the bound listening socket, so messages leave from the configured
                // port; if the socket was never created, the exception is only written to the
                // console.
                m_pLicUdpListener.Send( bSendData, bSendData.Length, sIp, iPort );
            }
            catch ( Exception e )
            {
                Console.WriteLine( e.ToString() );
            }
        }

        public void listen()
        {
            try
            {
                string strNewLine = "";

                //Enter the listening loop.
                while ( !m_bShutdown )
                {
                    // Polls Available instead of blocking on Receive, sleeping 10 ms when idle, so
                    // a set m_bShutdown is noticed within about that interval.
                    if ( m_pLicUdpListener.Available > 0 )
                    {
                        Byte[] received = m_pLicUdpListener.Receive( ref m_pEndPoint );
                        int i = received.Length;
                        // Datagrams shorter than six bytes are read and dropped with no log entry
                        // and no checkMac call.
                        if ( received.Length >= 6 )
                        {
                            //hex string....
                            Byte[] tmp_ByteArray = new byte[1];
                            string hex_string = "";

                            // Builds a space-separated hex dump of the whole datagram, e.g. bytes
                            // 0x01 0xAB give "01 AB ".
                            for ( int i_count = 0; i_count < received.Length; i_count++ )
                            {
                                tmp_ByteArray[0] = received[i_count];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray ) + " "; //mit leerzeichen
                            };

                            //global mac displaying 
                            int k = 43 + 1;

                            // Index k+5 = 49 must exist, so only datagrams of 50 bytes or more
                            // enter here; hex_string is then replaced by bytes 44..49 in colon
                            // form, e.g. "00:1A:2B:3C:4D:5E". Packets of 6 to 49 bytes keep the
                            // full dump built above.
                            if ( received.Length > k + 5 )
                            {
                                hex_string = "";
                                tmp_ByteArray[0] = received[k];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray, 0 );

                                hex_string = hex_string + ":";
                                tmp_ByteArray[0] = received[k + 1];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray, 0 );

                                hex_string = hex_string + ":";
                                tmp_ByteArray[0] = received[k + 2];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray, 0 );

                                hex_string = hex_string + ":";
                                tmp_ByteArray[0] = received[k + 3];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray, 0 );

                                hex_string = hex_string + ":";
                                tmp_ByteArray[0] = received[k + 4];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray, 0 );

                                hex_string = hex_string + ":";
                                tmp_ByteArray[0] = received[k + 5];
                                hex_string = hex_string + System.BitConverter.ToString( tmp_ByteArray, 0 );
                            }
                            // Called for every datagram of six bytes or more, with whichever of
                            // the two formats was built.
                            m_pSutController.checkMac( hex_string );

                            //PLAIN TEXT MESSAGE
                            strNewLine = System.Text.Encoding.ASCII.GetString( received, 0, received.Length );
                            // The global flag is only set here, never cleared by this class.
                            if ( strNewLine.Contains( "SUT50" ))
                            {
                                Global.@global.bIst_ein_SUT50 = true;
                            }
                            string strIP = m_pEndPoint.Address.ToString();
                            Global.@global.Instance.addToLog( "LicServer Received UDP: " + strNewLine );
                        }
                    }
                    else
                    {
                        Thread.Sleep( 10 );
                    }
                }
            }
            catch ( System.Threading.ThreadAbortException )
            {
                // ResetAbort cancels the automatic rethrow, so the thread ends quietly through
                // return.
                System.Threading.Thread.ResetAbort();
                return; 
            }
            catch ( System.Exception ex )
            {
                // Any other error ends the listening thread for good; nothing here restarts it.
                Global.@global.Instance.addToLog( "Generic Exception Handler -> listen(): " + ex.ToString() );
            }
        }

        public void shutdown()
        {
            // Set before closing, so a still-running loop stops at its next check.
            m_bShutdown = true;
            try
            {
                closeListener();
            }
            catch ( Exception e )
            {
                DALTEDOR.Global.@global.Instance.addToLog( "Error in Watcher->shutdown. " + e.ToString() );
            }
        }

        public void prData( string sData, IPEndPoint refEndPoint )
        {
            // LicOk is set only when the sender's address already equals SutIp; packets from other
            // addresses leave both values unchanged.
            if ( refEndPoint.Address.ToString() == m_pSutController.SutIp )
            {
                m_pSutController.SutIp = refEndPoint.Address.ToString();
                m_pSutController.LicOk = true;
            }

            prData( sData );
        }

        public void prData( string sData )
        {
        }
    }
}

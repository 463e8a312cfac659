/*
 * Receives UDP datagrams on a configured port and forwards them to the controller's translator.
 * The constructor binds the socket and starts listen on its own thread. listen polls the socket,
 * sets m_iSUT_RX_Timer, copies the sender's address into SutController.SutIp, logs the text and
 * passes the raw bytes to SUT_Datagram. Whenever listen ends after the socket was created, it sets
 * the global m_bListeneriszu flag and logs that the listener should restart. prData maps short
 * text commands onto view, window and camera calls, and send transmits through the same socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DALTEDOR
{
    public class SutServer
    {
        private Thread m_ThreadUdp;
        private UdpClient m_pUdpListener = null;
        private IPEndPoint m_pEndPoint = null;
        private int m_iNetworkPort = 0;
        private SutController m_pSutController = null;
        private bool m_bShutdown = false;
        
        //Constructor
        public SutServer( SutController pSutController, int iPort )
        {
            m_pSutController = pSutController;
            m_iNetworkPort = iPort;

            startNetworkListener();
        }

        //Destructor
        ~SutServer()
        {
            shutdown();
        }

        public void startNetworkListener()
        {
            try
            {
               m_ThreadUdp = new System.Threading.Thread( this.listen );
               // Binds to any local IPv4 address on the port; a failure is logged and leaves the
               // thread unstarted and m_pUdpListener null.
               m_pUdpListener = new System.Net.Sockets.UdpClient( m_iNetworkPort );
               // Receive replaces this with the sender's endpoint on every packet.
               m_pEndPoint = new IPEndPoint( IPAddress.Any, m_iNetworkPort );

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
                // the listener thread itself (on the close flag) ends its loop after the socket closed
                if ( m_ThreadUdp != Thread.CurrentThread ) m_ThreadUdp.Abort();
                if(m_pUdpListener != null)
                {
                    m_pUdpListener.Close();
                }
            }
            catch ( Exception e )
            {
                Global.@global.Instance.addToErrorLog( "Error in Edit Watcher->closeListener. " + e.ToString() );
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
                    // Polls instead of blocking, so shutdown and the background-close flag are
                    // checked about every 10 ms while idle.
                    if(m_pUdpListener.Available > 0 )
                    {
                        //SUT Leitung aktiv
                        m_pSutController.m_iSUT_RX_Timer = 1;
                        
                        // Receive needs a non-null ref endpoint; a null one ends the thread here,
                        // though the finally block still raises the restart flag.
                        if(m_pEndPoint == null) 
                        {
                            Global.@global.Instance.addToErrorLog( "UDP RX EndPoint=0!" );
                            return;
                        }

                        Byte[] received = m_pUdpListener.Receive( ref m_pEndPoint );
                        strNewLine = System.Text.Encoding.ASCII.GetString( received, 0, received.Length );
                        System.Diagnostics.Trace.WriteLine( "SUT50 UDP: >" + strNewLine + "<" );
                        if ( strNewLine!="?") System.Diagnostics.Trace.WriteLine( "SUT50 UDP: >" + strNewLine + "<" );
                        // The most recent sender becomes SutIp, so the translator call below uses
                        // whatever address sent last.
                        if ( m_pEndPoint.Address.ToString() != m_pSutController.SutIp)
                        {
                            m_pSutController.SutIp = m_pEndPoint.Address.ToString();
                            System.Diagnostics.Trace.WriteLine( "SUT IP Adress changed to: " + m_pEndPoint.Address.ToString() );
                        }
                        Global.@global.Instance.addToLog( "Received UDP: " + strNewLine );
                        // The translator gets the raw bytes, not the ASCII string, so non-text
                        // content reaches it unchanged.
                        m_pSutController.m_pSutTranslator.SUT_Datagram( m_pSutController.SutIp, received );

                    }
                    else
                    {
                        // Calls shutdown from the listener thread itself; closeListener skips
                        // Abort for the current thread, so the loop exits on m_bShutdown after
                        // this sleep.
                        if ( Global.@global.b_background_close ) shutdown();
                        Thread.Sleep( 10 );
                    }
                }
            }
            catch ( System.Threading.ThreadAbortException ) 
            {
                System.Threading.Thread.ResetAbort();
                return;
            }
            catch ( System.Exception ex )
            {
                Global.@global.Instance.addToLog( "Generic Exception Handler -> listen(): " + ex.ToString() );
            }
            finally
            {
                // Close does not clear m_pUdpListener, so once the socket was created this runs on
                // every exit of listen, whether by shutdown, abort or error.
                if ( m_pUdpListener != null ) 
                {
                    Global.@global.Instance.addToErrorLog( "SUT-RX -> Restart Listener !" );
                    Global.@global.Instance.m_bListeneriszu = true;
                }
            }
        }
        public void shutdown()
        {
            m_bShutdown = true;
            try
            {
                closeListener();
            }
            catch ( Exception e )
            {
                Global.@global.Instance.addToLog( "Error in Watcher->shutdown. " + e.ToString() );
            }
        }

        
        public void prData( string sData, IPEndPoint refEndPoint )
        {
            // Follows the sender's address into SutIp before handling the text, the same way
            // listen does.
            if ( refEndPoint.Address.ToString() != m_pSutController.SutIp )
            {
                m_pSutController.SutIp = refEndPoint.Address.ToString();
            }

            prData( sData );
        }

        public void prData( string sData )
        {
            // Commands must match exactly, with at most one trailing carriage return; "view+ "
            // with a space, for example, does nothing.
            if ( sData == "view+" || sData == "view+\r" ) m_pSutController.switchViewItem( true );
            if ( sData == "view-" || sData == "view-\r" ) m_pSutController.switchViewItem( false );
            if ( sData == "window+" || sData == "window+\r" ) m_pSutController.switchWindow( true );
            if ( sData == "window-" || sData == "window-\r" ) m_pSutController.switchWindow( false );

            // For example, "show12\r" becomes "12\r", then "12?", then "12", giving showCamera(12,
            // false, ""). Every "show" in the text is removed, and an empty, non-numeric or
            // out-of-range remainder makes short.Parse throw to the caller.
            if(sData.StartsWith( "show" ))
            {
                sData = sData.Replace( "show", "" );
                sData = sData.Replace( '\r', '?' );
                sData = sData.Replace( "?", "" );
                m_pSutController.showCamera( short.Parse( sData ), false, "" );
            }
        }
        public void send(byte[] dgram, int bytes, string hostname, int port)
        {
            // Sends the first `bytes` bytes of dgram; it silently does nothing when hostname is
            // empty or the socket was never created.
            if ( hostname != "" && m_pUdpListener != null ) m_pUdpListener.Send(dgram, bytes, hostname, port);
        }
    }
}

// Stand-in for the SUT50 keyboard, the network device that DALTEDOR's SUT control talks to (SutServer,
// SutLicServer, SutTranslator). Binds 127.0.0.2 (send2sut skips 127.0.0.1) on the display port 7000 and the
// licence port 9000 and sends to the plug-in's SUT listening port (sut.ini [SUT] ListeningPort, argument 1,
// default 7000) on 127.0.0.1.
// Standard input: "key 17" = press and release of key code 17 (decimal): 0x81 0x11, then 0x81 0x00;
//                 "raw 81 3B" = these bytes (hex) as one datagram, e.g. "raw C1 5B" joystick move, "raw C1 00" joystick release.
// Sends "?" every 5 s as keep-alive (the plug-in restarts its listener after 10 s without datagrams).
// Prints every display text it receives; answers "(CF:?)" with a made-up MAC at bytes 44-49 (never a valid key).
// Run: mono build/SUT50.exe [port]
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SUT50
{
    class Program
    {
        static void Main(string[] args)
        {
            IPEndPoint pPlugin = new IPEndPoint(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 7000);
            UdpClient pDisplay = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 7000));
            UdpClient pLicense = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 9000));

            // display datagram: 0x81, 0x7F 0x7D (clear) or 0x00 0x00, UTF-8 text, spaces or 0x7C (3-digit field)
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint pFrom = null;
                    byte[] received = pDisplay.Receive(ref pFrom);
                    Console.WriteLine("display: " + Encoding.UTF8.GetString(received, 3, received.Length - 3).TrimEnd(' ', '|'));
                }
            }) { IsBackground = true }.Start();

            // licence query: answer with "SUT50" and the MAC at bytes 44-49
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint pFrom = null;
                    byte[] received = pLicense.Receive(ref pFrom);
                    if (!Encoding.ASCII.GetString(received).Contains("(CF:?)")) continue;
                    byte[] answer = new byte[50];
                    Encoding.ASCII.GetBytes("SUT50").CopyTo(answer, 0);
                    new byte[] { 0x02, 0x53, 0x55, 0x54, 0x35, 0x30 }.CopyTo(answer, 44);
                    pLicense.Send(answer, answer.Length, pFrom);
                }
            }) { IsBackground = true }.Start();

            Timer pKeepAlive = new Timer(_ => pDisplay.Send(new byte[] { (byte)'?' }, 1, pPlugin), null, 0, 5000);

            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                string[] aWords = sLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (aWords[0] == "key")
                    {
                        pDisplay.Send(new byte[] { 0x81, byte.Parse(aWords[1]) }, 2, pPlugin);
                        pDisplay.Send(new byte[] { 0x81, 0x00 }, 2, pPlugin);
                    }
                    else if (aWords[0] == "raw")
                    {
                        byte[] bytes = aWords.Skip(1).Select(s => Convert.ToByte(s, 16)).ToArray();
                        pDisplay.Send(bytes, bytes.Length, pPlugin);
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("? key <code> | raw <hex bytes>");
                }
            }
            GC.KeepAlive(pKeepAlive);
        }
    }
}

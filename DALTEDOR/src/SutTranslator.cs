/*
 * Turns SUT50 terminal datagrams into button presses and PTZ camera moves on the SutController.
 * SUT_Datagram walks the bytes: an even-index byte with the top bit set picks the terminal and the
 * speed mode, and an odd-index byte with the top bit clear carries the input. Fixed mode looks
 * inputs up in m_mInternToExtern and may yield a direction or zoom letter, while variable mode
 * splits the input into pan and tilt levels. Command strings such as "Z1" or "Z1H3V3" go to
 * PTZ_Kommando, which parses them with Ergebnis_Pos. The term_* state and KameraPTZ are static, so
 * they persist across datagrams and instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VideoOS.Platform.Messaging;
using System.Windows;

namespace DALTEDOR
{
    public class SutTranslator
    {
        #region "Variablen"
        public static int SUT_ListeningPort = 7000;
        public static string SUT_Ip = "";
        public static int max_term = 32; //maximale Anzahl an SUT-Terminals, eigentlich ohne Funktion
        public static bool SUT_First = false;

        #region debug-Schalter
        /// <summary>
        /// When set, PTZ_Kommando logs the computed pan, tilt and crossfade values for each move.
        /// </summary>
        public static bool kommando_debug = true;
        public static bool error_debug = true;
        public static bool extreme_debug = false;
        #endregion

        #region werden von SUT50_ToSV verwendet um Variable Geschwindigkeit und VarioFunktion zu Berechnen

        /// <summary>
        /// Holds value &amp; 96 of the last command byte when bit 64 is set, else 0, so it is 0, 64
        /// or 96: 0 selects fixed-speed handling, and bit 32 gives the tilt direction in variable
        /// mode.
        /// </summary>
        public static int term_var = 0; // Simuclient-Variable für Variable Geschwindigkeit
        public static char term_zoom_befehl = ' '; // bisher ausgegebener Kamera-Zoom-Befehl
        /// <summary>
        /// A space means no command is active; an input of 0 sends a stop only while this or
        /// term_zoom_befehl is not a space.
        /// </summary>
        public static char term_pt_befehl = ' '; // bisher ausgegebener Kamera-Pan-Tilt-Befehl
        public static int term_eingabe = 0; // vom Simuclient übertragener Wert
        public static int term_kamera = 0;
        public static bool term_joy_up = false; // bisher ausgegebenen Kamerabefehl war Tilt-Down, also +-level-Stellung
        public static bool term_joy_right = false; // bisher ausgegebenen Kamerabefehl war Pan-Left, also +-level-Stellung
        public static int term_joy_pan = 0; // bisher ausgegebenen Kamerabefehl Pan mit level
        public static int term_joy_tilt = 0; // bisher ausgegebenen Kamerabefehl Tilt mit level
        public static bool term_tilt_dec = false; // bisher level für Tilt-Down verringert
        public static bool term_tilt_inc = false; // bisher level für Tilt-Down erhöht
        public static bool term_pan_dec = false; // bisher level für Pan-Left verringert
        public static bool term_pan_inc = false; // bisher level für Pan-Left erhöht
        #endregion
        #endregion
        #region "Collections"
        /// <summary>
        /// Maps terminal input codes to the button numbers given to buttonPressed; filled in the
        /// constructor and consulted by SUT_Datagram for inputs 16 to 63.
        /// </summary>
        public System.Collections.Generic.IDictionary<int, int> m_mInternToExtern = new System.Collections.Generic.Dictionary<int, int>();
        /// <summary>
        /// Last command letter sent for each camera number, written by PTZ_Kommando; it holds "T"
        /// after a stop.
        /// </summary>
        public static System.Collections.Generic.IDictionary<int, string> KameraPTZ = new System.Collections.Generic.Dictionary<int, string>();
        #endregion
        #region "Eingabezuordnung"
        /// <summary>
        /// Receives every button, camera and PTZ call made here; set once in the constructor.
        /// </summary>
        private SutController m_pSutController;
        /// <summary>
        /// Codes 16 to 31 become buttons 1 to 16 in a fixed order (17 to 21 give 1 to 5, 26 to 28
        /// give 6 to 8, 22 to 25 give 9 to 12, 16 gives 13, 29 to 31 give 14 to 16), and codes 32
        /// to 47 follow the same pattern shifted by 16 to buttons 17 to 32. Dictionary.Add throws
        /// on a repeated key, so each code may appear only once.
        /// </summary>
        public SutTranslator(SutController sutController)
        {
            m_pSutController = sutController;

            m_mInternToExtern.Add(17, 1);
            m_mInternToExtern.Add(18, 2);
            m_mInternToExtern.Add(19, 3);
            m_mInternToExtern.Add(20, 4);
            m_mInternToExtern.Add(21, 5);
            m_mInternToExtern.Add(26, 6);
            m_mInternToExtern.Add(27, 7);
            m_mInternToExtern.Add(28, 8);
            m_mInternToExtern.Add(22, 9);
            m_mInternToExtern.Add(23, 10);
            m_mInternToExtern.Add(24, 11);
            m_mInternToExtern.Add(25, 12);
            m_mInternToExtern.Add(16, 13);
            m_mInternToExtern.Add(29, 14);
            m_mInternToExtern.Add(30, 15);
            m_mInternToExtern.Add(31, 16);

            m_mInternToExtern.Add(33, 17);
            m_mInternToExtern.Add(34, 18);
            m_mInternToExtern.Add(35, 19);
            m_mInternToExtern.Add(36, 20);
            m_mInternToExtern.Add(37, 21);
            m_mInternToExtern.Add(42, 22);
            m_mInternToExtern.Add(43, 23);
            m_mInternToExtern.Add(44, 24);
            m_mInternToExtern.Add(38, 25);
            m_mInternToExtern.Add(39, 26);
            m_mInternToExtern.Add(40, 27);
            m_mInternToExtern.Add(41, 28);
            m_mInternToExtern.Add(32, 29);
            m_mInternToExtern.Add(45, 30);
            m_mInternToExtern.Add(46, 31);
            m_mInternToExtern.Add(47, 32);


            #region erweitert für SimuClient2.0
            // Codes 48 and above map to buttons 51 to 64; codes 59, 61, 62 and 63 also act as zoom
            // or camera-switch inputs in SUT_Datagram, so one input can trigger both.
            m_mInternToExtern.Add(48, 51);

            m_mInternToExtern.Add(53, 52); //Event 1

            m_mInternToExtern.Add(55, 53); //Event 2

            m_mInternToExtern.Add(58, 54); //Event 3


            m_mInternToExtern.Add(59, 61); // Live-Playback

            m_mInternToExtern.Add(61, 62); // Keyboard-Channel-Select

            m_mInternToExtern.Add(62, 63);  //Keyboard-Backward

            m_mInternToExtern.Add(63, 64);  //Keyboard-Forward

            #endregion

        }
        #endregion
        #region "Datenteil"
        /// <summary>
        /// Handles one received datagram. The terminal id and mode set by a command byte stay in
        /// effect for every following data byte until the next command byte; even-index bytes
        /// without the top bit and odd-index bytes with it are skipped.
        /// </summary>
        public void SUT_Datagram(String IP, byte[] bytes)
        {
            Funktionen f = new Funktionen();
            bool flag = true;
            char Kommando = 'a';
            bool joy_change_up_right = false;
            bool joy_change_down_left = false;
            if (bytes.Length >= 2)
            {
                // Logs only the first two bytes; longer datagrams are still processed in full
                // below.
                Global.@global.Instance.addToLog("SUT50: " + bytes[0].ToString() + " : " + bytes[1].ToString());
                Trace.WriteLine("SUT50 data: " + bytes[0].ToString() + " : " + bytes[1].ToString());
            }

            // Terminal 1 is used when the datagram does not start with a command byte.
            int terminal_id = 1;
            byte value = 0;
            byte[] arrayGegenTaucht = new byte[16];
            for (int i = 0; i < bytes.Length; i++)
            {
                value = bytes[i];
                //CMD 0x80 to 0xFF // Steurkommando um Terminal_ID zu bestimmen
                if (i % 2 == 0 && (value & 128) > 0)
                {
                    // The low five bits give terminal 0 to 31. Example: 0xE3 (227) gives terminal
                    // 3 and term_var 96, variable mode with bit 32 set; 0x83 gives terminal 3 and
                    // term_var 0, fixed mode.
                    terminal_id = value & 31;
                    if ((value & 64) > 0) term_var = value & 96; else term_var = 0;
                    // Each new command byte starts with no pending letter.
                    Kommando = 'a';
                }
                byte andValueA = bytes[i];
                if (i % 2 == 1 && ((andValueA & 128) == 0))
                {
                    // The camera number is set to 1 for each data byte, so every command string
                    // built below names camera 1.
                    term_kamera = 1;
                    term_eingabe = andValueA;
                    if (term_var == 0)
                    {
                        // Input 0 means release: a stop "T1" is sent only if a direction or zoom
                        // was issued and position entry (m_bEingabe_pos) is not active, and the
                        // flag is cleared afterwards either way.
                        if (term_eingabe == 0)
                        {
                            if ((term_pt_befehl != ' ' || term_zoom_befehl != ' ') && !m_pSutController.m_bEingabe_pos && term_kamera > 0)
                            {
                                Kommando = 'T';
                                if (flag) Global.@global.Instance.addToLog("PTZ STOPP:" + Kommando.ToString() + term_kamera.ToString());
                                PTZ_Kommando(Kommando.ToString() + term_kamera.ToString(), terminal_id);
                                term_pt_befehl = ' ';
                            }
                            m_pSutController.m_bEingabe_pos = false;
                        }

                        // Inputs 16 to 63 with a table entry press the mapped button, e.g. 17
                        // presses button 1 and 53 presses button 52; unmapped codes such as 49
                        // skip the call.
                        if (term_eingabe >= 16 && term_eingabe < 64)
                        {
                            Global.@global.Instance.addToLog("Eingabe:\t\t\t\t\t\t" + term_eingabe.ToString());
                            if (m_mInternToExtern.ContainsKey(term_eingabe)) {
								m_pSutController.buttonPressed(m_mInternToExtern[term_eingabe]);
							}
						}
                        
                        // Inputs 49 to 63 are also tried as camera commands after any button press
                        // above.
                        if (term_eingabe >= 49 && !(term_eingabe > 63))
                        {
                            if (term_kamera > 0)
                            {
                                // Fixed-speed directions: 49 X, 50 Y, 51 Z, 52 L, 54 U, 56 J, 57
                                // K, 60 R. PTZ_Kommando turns Y and J into pan +1 and -1, X and L
                                // into tilt only, and the rest into both axes.
                                if (term_eingabe == 49) Kommando = 'X';
                                if (term_eingabe == 50) Kommando = 'Y';
                                if (term_eingabe == 52) Kommando = 'L';
                                if (term_eingabe == 56) Kommando = 'J';
                                if (term_eingabe == 51) Kommando = 'Z';
                                if (term_eingabe == 54) Kommando = 'U';
                                if (term_eingabe == 60) Kommando = 'R';
                                if (term_eingabe == 57) Kommando = 'K';
                                // The letter is remembered so that a later input 0 triggers the
                                // stop.
                                if (Kommando != 'a') term_pt_befehl = Kommando;

                                if (Kommando == 'a')
                                {
                                    // Zoom letters are kept apart in term_zoom_befehl; D becomes
                                    // zoom +1 and N zoom -1 in PTZ_Kommando.
                                    if (term_eingabe == 59) Kommando = 'D'; //Ransch
                                    if (term_eingabe == 61) Kommando = 'N'; //Raus

                                    if (Kommando != 'a') term_zoom_befehl = Kommando;
                                }

                                if (Kommando == 'a')
                                {
                                    // Input 63 shows the configured left camera, or steps the view
                                    // item when DefinedCamera_left is 0 or less; input 62 does the
                                    // same for the right side.
                                    if (term_eingabe == 63) { if (Global.@global.Instance.DefinedCamera_left > 0) m_pSutController.showCamera(Global.@global.Instance.DefinedCamera_left, true, ""); else m_pSutController.switchViewItem(false); }
                                    if (term_eingabe == 62) { if (Global.@global.Instance.DefinedCamera_right > 0) m_pSutController.showCamera(Global.@global.Instance.DefinedCamera_right, true, ""); else m_pSutController.switchViewItem(true); }
                                    // Any input from 49 to 63 without a letter, such as 53, 55,
                                    // 58, 62 or 63, returns here, so byte pairs after it in the
                                    // same datagram are not handled.
                                    return; // Rücksprung um Geschwindigkeitsmodus-Suche auszulassen
                                }

                                if (Kommando != 'a')
                                {   // löst PTZ-Botchain aus  
                                    if (flag) Global.@global.Instance.addToLog("PTZ FixSpeed:" + Kommando.ToString() + term_kamera.ToString());
                                    // Sends letter plus camera, e.g. input 51 gives "Z1" with no
                                    // H/V part, so PTZ_Kommando keeps unit speeds.
                                    PTZ_Kommando(Kommando.ToString() + term_kamera.ToString(), terminal_id);
                                }

                            }

                        }

                    }
                    else
                    {
                        // Variable mode: the data byte holds the tilt level in bits 0 to 2, the
                        // pan direction in bit 3 and the pan level in bits 4 to 6, while the tilt
                        // direction comes from bit 32 of the command byte. Example: term_var 96
                        // and input 59 (0x3B) give tilt 3, pan 3, right.
                        if ((term_var & 64) > 0)
                        {
                            if ((term_eingabe & 7) > 0)
                            { // tilt
                                // A direction flip counts as a change only on an axis whose new
                                // level is nonzero, compared against the direction stored from the
                                // previous data byte.
                                if ((term_var & 32) > 0 && term_joy_up == false) joy_change_down_left = true;
                                if ((term_var & 32) == 0 && term_joy_up == true) joy_change_down_left = true;
                            }
                            if (term_eingabe / 16 > 0)
                            {//pan
                                if ((term_eingabe & 8) > 0 && term_joy_right == false) joy_change_up_right = true;
                                if ((term_eingabe & 8) == 0 && term_joy_right == true) joy_change_up_right = true;
                            }

                            if ((term_var & 32) > 0)
                                term_joy_up = true; // down

                            else
                                term_joy_up = false; // up

                            if ((term_eingabe & 8) > 0)
                                term_joy_right = true; // rechts

                            else
                                term_joy_right = false; // links

                            // The inc/dec flags compare the previous levels with the new ones, so
                            // they must be set before the new levels overwrite term_joy_pan and
                            // term_joy_tilt.
                            term_tilt_dec = false;
                            term_tilt_inc = false;
                            term_pan_inc = false;
                            term_pan_dec = false;

                            if (term_joy_pan < term_eingabe / 16) term_pan_inc = true; //pan erhöht bzw. vermindert?
                            if (term_joy_pan > term_eingabe / 16) term_pan_dec = true;
                            if (term_joy_tilt < (term_eingabe & 7)) term_tilt_inc = true;
                            if (term_joy_tilt > (term_eingabe & 7)) term_tilt_dec = true;


                            term_joy_tilt = (term_eingabe & 7);
                            term_joy_pan = term_eingabe / 16;

                            if (term_kamera > 0)
                            {
                                // With both levels zero the letter becomes T and the remembered
                                // pan-tilt letter is cleared.
                                if (term_joy_tilt == 0 && term_joy_pan == 0 && (term_pt_befehl != ' ' || term_pt_befehl != 'P')) { Kommando = 'T'; term_pt_befehl = ' '; }
                                //Ausgabe der Geschwindigkeits-Kamera-Steuerung relativ zur Höhenposition 'V' und Breitenposition 'H'
                                if (joy_change_up_right || joy_change_down_left || term_pan_inc || term_pan_dec || term_tilt_dec || term_tilt_inc)
                                {

                                    // A letter is chosen only when a direction or level changed,
                                    // so repeating the same joystick byte sends nothing new. Pan
                                    // alone gives Y or J by direction, tilt alone L or X, both
                                    // axes U, Z, R or K; the 59 example with term_var 96 gives Z.
                                    if (term_joy_tilt == 0 && term_joy_pan > 0 && term_joy_right == true) Kommando = 'Y';
                                    else if (term_joy_tilt == 0 && term_joy_pan > 0 && term_joy_right == false) Kommando = 'J';
                                    else if (term_joy_tilt > 0 && term_joy_pan == 0 && term_joy_up == false) Kommando = 'L';
                                    else if (term_joy_tilt > 0 && term_joy_pan == 0 && term_joy_up == true) Kommando = 'X';

                                    else if (term_joy_tilt > 0 && term_joy_pan > 0 && term_joy_up == false && term_joy_right == true) Kommando = 'U';
                                    else if (term_joy_tilt > 0 && term_joy_pan > 0 && term_joy_up == true && term_joy_right == true) Kommando = 'Z';
                                    else if (term_joy_tilt > 0 && term_joy_pan > 0 && term_joy_up == false && term_joy_right == false) Kommando = 'R';
                                    else if (term_joy_tilt > 0 && term_joy_pan > 0 && term_joy_up == true && term_joy_right == false) Kommando = 'K';

                                }
                                if (Kommando == 'a' && term_joy_pan == 0 && term_joy_tilt == 0 && term_pt_befehl > 0)
                                {
                                    Kommando = 'T';
                                    if (flag)
                                    {
                                        string letzterBefehl;
                                        KameraPTZ.TryGetValue(term_kamera, out letzterBefehl);
                                        Global.@global.Instance.addToLog("STOPP" + letzterBefehl);
                                    }
                                }
                                if (Kommando != 'a')
                                { // löst PTZ-Botchain aus
                                    #region "Pan-Tilt"
                                    if (flag) Global.@global.Instance.addToLog("PTZ Variable Speed:" + Kommando.ToString() + term_kamera.ToString());
                                    // The variable-speed message appends both levels, e.g.
                                    // "Z1H3V3"; a stop built here reads like "T1H0V0".
                                    PTZ_Kommando(Kommando + term_kamera.ToString() + "H" + term_joy_pan.ToString() + "V" + term_joy_tilt.ToString(), terminal_id);
                                    #endregion

                                }

                            }

                        }

                    }
                }



            }

        }
        /// <summary>
        /// Acts only on messages whose first letter is a known command and ignores others without
        /// output. The first digit run gives the camera number, and nothing happens for camera 0.
        /// </summary>
        public void PTZ_Kommando(string msg, int terminal_id)
        {

            if (msg.StartsWith("D") || msg.StartsWith("N") || msg.StartsWith("Y") || msg.StartsWith("L") || msg.StartsWith("J") || msg.StartsWith("X") || msg.StartsWith("H") || msg.StartsWith("Z") || msg.StartsWith("U") || msg.StartsWith("R") || msg.StartsWith("K") || msg.StartsWith("L") || msg.StartsWith("T"))
            {

                try
                {
                    // For "Z1H3V3", Ergebnis_Pos yields camera 1.
                    var ergebnis = Ergebnis_Pos(msg);
                    int kamera = ergebnis.Item1;
                    if (kamera > 0)
                    {
                        // A message beginning with H calls prPtzPos instead of a move.
                        if (msg.StartsWith("H"))
                            m_pSutController.prPtzPos();
                        else
                        {
                            double Pan1 = 0; //0 1 -1
                            double Tilt1 = 0; //0 1 -1
                            double Zoom1 = 0; //0 1 -1
                            double CrossFade = 0; //0 1 -1

                            if (msg.Substring(0, 1) == "T")
                            {
                                // A stop records "T" for the camera and calls prPtz with no data.
                                KameraPTZ[kamera] = msg.Substring(0, 1); // überschreibt Ausgabe von Commands/gerade aktuellen Anweisungen
                                m_pSutController.prPtz();


                            }
                            else
                            {
                                KameraPTZ[kamera] = msg.Substring(0, 1);

                                // Letters become unit directions; m_bTiltInverse flips the tilt
                                // sign for X, L, Z, U, R and K, e.g. X is tilt -1 normally and +1
                                // when inverted.
                                if (KameraPTZ[kamera] == "Y") Pan1 = 1;
                                if (KameraPTZ[kamera] == "J") Pan1 = -1;
                                if (Global.@global.Instance.m_bTiltInverse == true)
                                {
                                    if (KameraPTZ[kamera] == "X") Tilt1 = 1;
                                    if (KameraPTZ[kamera] == "L") Tilt1 = -1;
                                }
                                else
                                {
                                    if (KameraPTZ[kamera] == "X") Tilt1 = -1;
                                    if (KameraPTZ[kamera] == "L") Tilt1 = 1;
                                }

                                if (Global.@global.Instance.m_bTiltInverse == true)
                                {
                                    if (KameraPTZ[kamera] == "Z") { Pan1 = 1; Tilt1 = 1; }
                                    if (KameraPTZ[kamera] == "U") { Pan1 = 1; Tilt1 = -1; }
                                    if (KameraPTZ[kamera] == "R") { Pan1 = -1; Tilt1 = -1; }
                                    if (KameraPTZ[kamera] == "K") { Pan1 = -1; Tilt1 = 1; }
                                }
                                else
                                {
                                    if (KameraPTZ[kamera] == "Z") { Tilt1 = -1; Pan1 = 1; }
                                    if (KameraPTZ[kamera] == "U") { Pan1 = 1; Tilt1 = 1; }
                                    if (KameraPTZ[kamera] == "R") { Pan1 = -1; Tilt1 = 1; }
                                    if (KameraPTZ[kamera] == "K") { Pan1 = -1; Tilt1 = -1; }
                                }

                                if (KameraPTZ[kamera] == "D") { Zoom1 = 1; }

                                if (KameraPTZ[kamera] == "N") { Zoom1 = -1; }

                                // With an H/V part the pan level is parsed from the text starting
                                // at H and the tilt level from the text starting at V, each
                                // clamped to MaxSpeed, then each direction is scaled by level /
                                // DefinedMaxSpeed. Example: "Z1H3V3" with DefinedMaxSpeed 7 and
                                // MaxSpeed 7 gives pan 3/7, about 0.43, and tilt of the same size.
                                // Fixed-mode messages have no H/V and keep ±1.
                                if (msg.Contains("H") && msg.Contains("V"))
                                {
                                    var maxspeed = Global.@global.Instance.DefinedMaxSpeed;
                                    int hspeed = maxspeed;
                                    int vspeed = maxspeed;

                                    int hindex = msg.IndexOf("H");
                                    // Cutting at H keeps the camera digits out of the speed parse.
                                    msg = msg.Substring(hindex, msg.Length - hindex);
                                    ergebnis = Ergebnis_Pos(msg);

                                    hspeed = ergebnis.Item1;

                                    // The V part is taken from the already shortened text, so its
                                    // digits follow the pan level.
                                    hindex = msg.IndexOf("V");
                                    string vspeedstr = msg.Substring(hindex, msg.Length - hindex);
                                    ergebnis = Ergebnis_Pos(vspeedstr);

                                    vspeed = ergebnis.Item1;

                                    int iClientMaxSpeed = Global.@global.Instance.MaxSpeed;
                                    if (hspeed > iClientMaxSpeed) hspeed = iClientMaxSpeed;
                                    if (vspeed > iClientMaxSpeed) vspeed = iClientMaxSpeed;

                                    Pan1 = Pan1 / maxspeed * hspeed;
                                    Tilt1 = Tilt1 / maxspeed * vspeed;
                                    CrossFade *= (Math.Abs(Pan1) + Math.Abs(Tilt1)) / 2;
                                }
                                if (kommando_debug) Global.@global.Instance.addToLog("H-Speed:" + Pan1.ToString() + " V-Speed:" + Tilt1.ToString() + "Schnitt-V:" + CrossFade.ToString());



                                // Any nonzero axis starts a move with the signed values as
                                // directions and their absolute values as speeds; when all three
                                // are zero, prPtz is called with no data.
                                if (Pan1 != 0 || Tilt1 != 0 || Zoom1 != 0)
                                {
                                    #region "DGUARD"
                                    PTZMoveStartCommandData2 CommandData;
                                    CommandData = new PTZMoveStartCommandData2();


                                    double.TryParse(Pan1.ToString(), out CommandData.Pan);
                                    double.TryParse(Tilt1.ToString(), out CommandData.Tilt);
                                    double.TryParse(Zoom1.ToString(), out CommandData.Zoom);


                                    CommandData.PanSpeed = Math.Abs(Pan1);
                                    CommandData.TiltSpeed = Math.Abs(Tilt1);
                                    CommandData.ZoomSpeed = Math.Abs(Zoom1);

                                    m_pSutController.prPtz(CommandData);

                                    #endregion


                                }
                                else
                                {

                                    m_pSutController.prPtz();

                                }

                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is shown in a message box and not rethrown, so SUT_Datagram
                    // carries on with its next byte.
                    MessageBox.Show("Error in variable speed PTZ <-  " + ex.ToString());
                }
            }
        }
        public static Tuple<int, string, string> GetPerson()
        {
            return Tuple.Create(1, "Bill", "Gates");
        }

        /// <summary>
        /// Returns the first run of decimal digits as a number plus the text after the character
        /// that ended that run. Example: "Z1H3V3" gives (1, "3V3") and "V3" gives (3, ""). With no
        /// digits the number is 0, because TryParse fails on an empty string, and the rest is
        /// empty; a run too long for int also yields 0.
        /// </summary>
        public static Tuple<int, string> Ergebnis_Pos(string eingabe)
        {

            string nummerweise = "";
            int counter = 0;
            bool flag = false;
            int ergebnisnummerweise = 0;
            //finde herraus an welcher Position die Ziffer beginnt
            foreach (char zeichen in eingabe)
            {
                if (zeichen >= '0' && zeichen <= '9')
                {
                    nummerweise += zeichen;
                    flag = true;
                    counter += 1;
                }
                else
                {
                    // Counting the non-digit that ends the run makes the returned rest start after
                    // it.
                    counter += 1;
                    if (flag == true)
                    {
                        break;
                    }
                }
            }
            int.TryParse(nummerweise, out ergebnisnummerweise);
            return Tuple.Create(ergebnisnummerweise, eingabe.Substring(counter));
        }
        #endregion
    }
}

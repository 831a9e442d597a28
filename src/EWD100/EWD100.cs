/*
 * Sets a resistance or a temperature sensor's simulated value on a device over a serial port, or
 * reads its firmware versions, based on at most two command-line arguments. Main parses the
 * arguments into a lowercase key/value dictionary and opens the port, either by the given name or
 * by searching the port descriptions. It then runs at most one value setter or the version query
 * through the else-if chain. Each handler parses and range-checks its value, sends an opcode with
 * a scaled integer to the device, and removes its key. Any key still left afterwards counts as
 * invalid, so handlers must remove what they consume.
 */
using System.IO.Ports;
using System.Collections.Generic;

namespace EWD100
{
    class EWD100
    {
        /// <summary>
        /// Shared state set only by OpenSerialPort; Main closes it at the end if it was created.
        /// </summary>
        private static SerialPort comPort;
        /// <summary>
        /// Stays null when no port name is known, which makes Main skip all device commands; it is
        /// created before Open, so it is set even if opening fails.
        /// </summary>
        private static ComPortDevice comPortDevice;

        /// <summary>
        /// Runs a single operation per call; when several operation keys are given, only the first
        /// in the chain runs and the rest are reported as invalid.
        /// </summary>
        static void Main(string[] args)
        {
            // Parameters has only 2 entires:
            // portname=comX defines the port, if empty the application tries to find correct port
            if (args.Length <= 2)
            {
                // Dictionary contains all given parameters
                Dictionary<string, string> dictionaryParameters = new Dictionary<string, string>();

                // set regex
                System.Text.RegularExpressions.Regex splitter =
                  new System.Text.RegularExpressions.Regex(@"^-{1,2}|^/|=|:",
                  System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // get and split parameters
                string[] parameters;
                // Arguments without a leading dash or slash are accepted too, e.g.
                // "portname=com3".
                foreach (string _parameter in args)
                {
                    // The splitter strips a leading "-", "--" or "/" and splits at "=" or ":".
                    // "-pt100=25" gives three parts with an empty first part, "pt100=25" gives
                    // two, "version" gives one, and "-version" gives an empty part and the name.
                    parameters = splitter.Split(_parameter, 3);

                    // The leading dash or slash produced an empty first part, so the name is part
                    // 1 and the value is part 2.
                    if (parameters.Length == 3)
                    {
                        // Keys and values are lowercased. A repeated key keeps the value given
                        // last.
                        dictionaryParameters[parameters[1].ToLower()] = parameters[2].ToLower();
                    }
                    else if (parameters.Length == 2 && parameters[0] != "")
                    {
                        // A non-empty first part means there was no prefix, so the name comes
                        // first.
                        dictionaryParameters[parameters[0].ToLower()] = parameters[1].ToLower();
                    }
                    else
                    {
                        // Covers a bare name or a prefixed name without a value; the last part is
                        // the name and it is stored with an empty value, as "version" needs.
                        dictionaryParameters[parameters[parameters.Length - 1].ToLower()] = "";
                    }
                }

                // The help keys are removed after printing so that they are not later reported as
                // invalid parameters.
                if (dictionaryParameters.ContainsKey("help") || dictionaryParameters.ContainsKey("?"))
                {
                    WriteHelp();
                    dictionaryParameters.Remove("help");
                    dictionaryParameters.Remove("?");
                }
                    

                // An explicit port name skips the search; "-portname" with no value gives an empty
                // name, which OpenSerialPort reports as a failed connection.
                if (dictionaryParameters.ContainsKey("portname"))
                {
                    OpenSerialPort(dictionaryParameters["portname"]);
                    dictionaryParameters.Remove("portname");
                }
                else
                {
                    // Searches the port descriptions for a case-sensitive substring match.
                    List<COMPortInfo> comPorts = COMPortInfo.GetCOMPortsInfo();
                    string comPortName = string.Empty;

                    // The loop does not stop at a match, so with several matching ports each one
                    // is announced and the last one is used.
                    foreach (COMPortInfo info in comPorts)
                    {
                        if (info.Description.Contains("Elektronische"))
                        {
                            comPortName = info.Name;
                            System.Console.WriteLine("Es wurde das Gerät an COM-Port " + comPortName + " konfiguriert.");
                        }
                    }

                    // If nothing matched, the name is still empty and no port object is created.
                    OpenSerialPort(comPortName);
                }

                // Null only when no port name was available; a port that failed to open still gets
                // here.
                if(comPortDevice != null)
                {
                    // evaluate parameters
                    if (dictionaryParameters.ContainsKey("resistance"))
                    {
                        SetResistanceValue(dictionaryParameters, comPortDevice);
                    }
                    else if (dictionaryParameters.ContainsKey("pt100"))
                    {
                        SetPt100Value(dictionaryParameters, comPortDevice);
                    }
                    else if (dictionaryParameters.ContainsKey("pt500"))
                    {
                        SetPt500Value(dictionaryParameters, comPortDevice);
                    }
                    else if (dictionaryParameters.ContainsKey("pt1000"))
                    {
                        SetPt1000Value(dictionaryParameters, comPortDevice);
                    }
                    else if (dictionaryParameters.ContainsKey("ntc10k"))
                    {
                        SetNTC10KValue(dictionaryParameters, comPortDevice);
                    }
                    else if (dictionaryParameters.ContainsKey("ntc100k"))
                    {
                        SetNTC100KValue(dictionaryParameters, comPortDevice);
                    }
                    else if (dictionaryParameters.ContainsKey("version"))
                    {
                        System.Console.WriteLine(GetFirmwareVersion(dictionaryParameters, comPortDevice));
                    }

                    // Everything the chain handled has already been removed, so any key left over,
                    // such as a misspelled one or a second operation, counts as invalid.
                    if (dictionaryParameters.Count > 0)
                    {
                        System.Console.WriteLine("Ungültiger Parameter!");
                        WriteHelp();
                    }
                }

                // Closes the port even when it never opened, since the object exists once a name
                // was given.
                if (comPort != null)
                {
                    comPort.Close();
                }
            }
            else
            {
                // A count check alone: two operations, or a port name plus one operation, still
                // pass it.
                System.Console.WriteLine("Zu viele Parameter! Es ist maximal möglich 2 Parameter mitzugeben.");
            }
        }

        /// <summary>
        /// Opens the port at 19200 baud, even parity, 8 data bits and one stop bit; a failed Open
        /// only prints the error message and does not stop the program.
        /// </summary>
        private static void OpenSerialPort(string port)
        {
            if (port != string.Empty)
            {
                comPort = new SerialPort(port, 19200, Parity.Even, 8, StopBits.One);
                comPortDevice = new ComPortDevice(comPort);
                try
                {
                    comPort.Open();
                }
                catch (System.Exception exc)
                {
                    System.Console.WriteLine("Die Verbindung konnte nicht aufgebaut werden.\r\n" + exc.Message);
                }
            }
            else
            {
                System.Console.WriteLine("Es konnte keine Verbindung aufgebaut werden. Überprüfen Sie, ob das Gerät korrekt angeschlossen wurde!");
            }
        }

        /// <summary>
        /// Lists the accepted keys and their value ranges, matching the checks in the validators.
        /// </summary>
        private static void WriteHelp()
        {
            System.Console.WriteLine("Parameter:");
            System.Console.WriteLine("portname    Com-Port des EWD 100; \"com\"+Portnummer");
            System.Console.WriteLine("resistance  Wertebereich: 1 bis 8388607; Auflösung: 1;\r\n            Setzt Widerstandswert in Ohm.");
            System.Console.WriteLine("pt100       Wertebereich: -200 bis 850; Auflösung: 5;\r\n            Setzt Temperatur für den entspr. Widerstandswert eines Pt100 in °C");
            System.Console.WriteLine("pt500       Wertebereich: -200 bis 850; Auflösung: 5;\r\n            Setzt Temperatur für den entspr. Widerstandswert eines Pt500 in °C");
            System.Console.WriteLine("pt1000      Wertebereich: -200 bis 850; Auflösung: 5;\r\n            Setzt Temperatur für den entspr. Widerstandswert eines Pt1000 in °C");
            System.Console.WriteLine("ntc10k      Wertebereich: -40 bis 125; Auflösung: 0.1;\r\n            Setzt Temperatur für den entspr. Widerstandswert eines NTC10K in °C");
            System.Console.WriteLine("ntc100k     Wertebereich: -40 bis 125; Auflösung: 0.1;\r\n            Setzt Temperatur für den entspr. Widerstandswert eines NTC100K in °C");
            System.Console.WriteLine("version     Zeigt die aktuelle Version der Applikation und des Bootloaders an");
        }

        /// <summary>
        /// On a parse failure the value stays 0, which is below the minimum of 1, so both the parse
        /// error and the range message are printed and nothing is sent.
        /// </summary>
        private static void SetResistanceValue(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            int resistanceValue = 0;
            try
            {
                resistanceValue = int.Parse(dictionaryParameters["resistance"]);
            }
            catch (System.FormatException fe)
            {
                HandleParseError(fe);
            }
            catch (System.OverflowException oe)
            {
                HandleParseError(oe);
            }
            catch (System.ArgumentNullException ae)
            {
                HandleParseError(ae);
            }

            bool resistanceValueIsOk = Validation.ResistanceValidator.Validate(resistanceValue);
            if (resistanceValueIsOk == true)
            {
                // The resistance is sent unscaled, in ohms; 10 is passed as the last argument of
                // every device call here.
                comPortDevice.SendCommandToDevice((byte)Opcode.Resistance, resistanceValue, 10);
            }
            else
            {
                System.Console.WriteLine(@"Widerstand liegt nicht im Wertebereich von 1 bis 8 388 607");
            }
            // The key is removed whether or not the value was sent, so a bad value is not also
            // reported as an invalid parameter.
            dictionaryParameters.Remove("resistance");
        }

        private static void SetPt100Value(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            // On a parse failure the value stays int.MinValue, which fails the range check, so
            // nothing is sent.
            int pt100Value = int.MinValue;
            try
            {
                pt100Value = int.Parse(dictionaryParameters["pt100"]);
            }
            catch (System.FormatException fe)
            {
                HandleParseError(fe);
            }
            catch (System.OverflowException oe)
            {
                HandleParseError(oe);
            }
            catch (System.ArgumentNullException ae)
            {
                HandleParseError(ae);
            }

            // The check needs -200 to 850 and a multiple of 5; C# remainder keeps the sign, so
            // negative values such as -195 give 0 and pass.
            bool pt100ValueIsOk = Validation.PtDegreeValidator.Validate(pt100Value);
            if (pt100ValueIsOk == true)
            {
                // The temperature is sent in tenths of a degree, e.g. 25 becomes 250.
                comPortDevice.SendCommandToDevice((byte)Opcode.Pt100, pt100Value * 10, 10);
            }
            else
            {
                System.Console.WriteLine(@"Der Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein");
            }
            dictionaryParameters.Remove("pt100");
        }

        private static void SetPt500Value(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            int pt500Value = int.MinValue;
            try
            {
                pt500Value = int.Parse(dictionaryParameters["pt500"]);
            }
            catch (System.FormatException fe)
            {
                HandleParseError(fe);
            }
            catch (System.OverflowException oe)
            {
                HandleParseError(oe);
            }
            catch (System.ArgumentNullException ae)
            {
                HandleParseError(ae);
            }

            bool pt500ValueIsOk = Validation.PtDegreeValidator.Validate(pt500Value);
            if (pt500ValueIsOk == true)
            {
                // Same scaling as Pt100: -200 becomes -2000.
                comPortDevice.SendCommandToDevice((byte)Opcode.Pt500, pt500Value * 10, 10);
            }
            else
            {
                System.Console.WriteLine(@"Der Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein");
            }
            dictionaryParameters.Remove("pt500");
        }

        private static void SetPt1000Value(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            int pt1000Value = int.MinValue;
            try
            {
                pt1000Value = int.Parse(dictionaryParameters["pt1000"]);
            }
            catch (System.FormatException fe)
            {
                HandleParseError(fe);
            }
            catch (System.OverflowException oe)
            {
                HandleParseError(oe);
            }
            catch (System.ArgumentNullException ae)
            {
                HandleParseError(ae);
            }

            bool pt1000ValueIsOk = Validation.PtDegreeValidator.Validate(pt1000Value);
            if (pt1000ValueIsOk == true)
            {
                // Same scaling as Pt100: 850 becomes 8500.
                comPortDevice.SendCommandToDevice((byte)Opcode.Pt1000, pt1000Value * 10, 10);
            }
            else
            {
                System.Console.WriteLine(@"Der Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein");
            }
            dictionaryParameters.Remove("pt1000");
        }

        private static void SetNTC10KValue(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            // On a parse failure the value stays NaN, which fails the range check, so nothing is
            // sent.
            double ntc10KValue = double.NaN;
            try
            {
                // ',' is turned into '.' so "22,5" and "22.5" both parse as 22.5 under the
                // invariant culture, whatever the culture of the system.
                ntc10KValue = double.Parse(dictionaryParameters["ntc10k"].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.FormatException fe)
            {
                HandleParseError(fe);
            }
            catch (System.OverflowException oe)
            {
                HandleParseError(oe);
            }
            catch (System.ArgumentNullException ae)
            {
                HandleParseError(ae);
            }

            // The range check runs before rounding, so 125.04 passes and becomes 125.0, while
            // 125.06 fails; NaN fails because every comparison with it is false.
            bool ntc10KValueIsOk = Validation.NTCDegreeValidator.Validate(ntc10KValue);
            // Values with more than one decimal are not rejected but rounded to one decimal here.
            ntc10KValue = System.Math.Round(ntc10KValue, 1);
            if (ntc10KValueIsOk == true)
            {
                // Rounded to tenths and scaled by 10, e.g. 22.5 becomes 225; the int cast drops
                // whatever fraction remains after scaling.
                comPortDevice.SendCommandToDevice((byte)Opcode.NTC10K, (int)(ntc10KValue * 10), 10);
            }
            else
            {
                System.Console.WriteLine(@"Der NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben");
            }
            dictionaryParameters.Remove("ntc10k");
        }

        private static void SetNTC100KValue(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            // On a parse failure the value stays NaN, which fails the range check, so nothing is
            // sent.
            double ntc100KValue = double.NaN;
            try
            {
                // ',' becomes '.' so both separators parse under the invariant culture.
                ntc100KValue = double.Parse(dictionaryParameters["ntc100k"].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (System.FormatException fe)
            {
                HandleParseError(fe);
            }
            catch (System.OverflowException oe)
            {
                HandleParseError(oe);
            }
            catch (System.ArgumentNullException ae)
            {
                HandleParseError(ae);
            }

            // As with NTC10K, the check sees the unrounded value and rounding follows.
            bool ntc100KValueIsOk = Validation.NTCDegreeValidator.Validate(ntc100KValue);
            ntc100KValue = System.Math.Round(ntc100KValue, 1);
            if (ntc100KValueIsOk == true)
            {
                // Scaled to tenths of a degree the same way as NTC10K.
                comPortDevice.SendCommandToDevice((byte)Opcode.NTC100K, (int)(ntc100KValue * 10), 10);
            }
            else
            {
                System.Console.WriteLine(@"Der NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben");
            }
            dictionaryParameters.Remove("ntc100k");
        }

        /// <summary>
        /// The key is removed before the device is asked, so it never counts as invalid, even when
        /// the read fails.
        /// </summary>
        private static string GetFirmwareVersion(Dictionary<string, string> dictionaryParameters, ComPortDevice comPortDevice)
        {
            dictionaryParameters.Remove("version");
            // The version query sends an empty payload and uses the reply bytes.
            var response = comPortDevice.SendCommandToDevice((byte)Opcode.FirmwareVersion, new byte[0] { }, 10);
            // The version data begins at byte 3. Each version is major.minor.build, where build is
            // a big-endian 16-bit number, e.g. bytes 0x01 0x02 give build 258. A shorter or empty
            // response, e.g. when the port did not open, holds no versions.
            if (response.Length < 11)
            {
                return "Die Version konnte nicht gelesen werden";
            }
            return "Bootloader Version: " + response[3] + "." + response[4] + "." + ((response[5] << 8) + response[6]) +
                "\r\nApplication Version: " + response[7] + "." + response[8] + "." + ((response[9] << 8) + response[10]);
        }

        /// <summary>
        /// Only prints the exception message; each caller then relies on its out-of-range start
        /// value to keep anything from being sent.
        /// </summary>
        private static void HandleParseError(System.Exception ex)
        {
            System.Console.WriteLine("Gültigen Zahlenwert angeben! " + ex.Message);
        }
    }
}

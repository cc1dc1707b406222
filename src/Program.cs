/*
 * Reads GPS sentences from a serial port named on the command line and saves the latitude and
 * longitude from a $GPRMC sentence into text files beside the executable. Main picks the port,
 * opens it at 9600 baud, 8 data bits, no parity and one stop bit, then resets the output files. It
 * polls the port until one read holds all required sentence types, or until the retry limit is
 * reached. A matching read is saved to GPSData.txt, read back line by line, and parsed. Errors are
 * written to IOError.txt, and every shown path exits with code 0.
 */
using System;
using System.IO;
using System.Threading;
using System.IO.Ports;

namespace SerialPortTest
{
    class Program
    {
        static void Main(string[] args)
        {
            string SerialPortName = "";
            string line;

            // When several arguments start with "COM", the last one wins, so "COM3 COM5" selects
            // COM5.
            foreach (string arg in args)
            {
                if (arg.StartsWith("COM"))
                {
                    SerialPortName = arg.Trim();
                }
            }

            if(string.IsNullOrEmpty(SerialPortName)==true)
            {
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\IOError.txt", "CommPort not set");
                // A missing port exits with the same code 0 as success, so only IOError.txt tells
                // a caller what went wrong.
                Environment.Exit(0);
            }

            SerialPort SerialPort1 = new SerialPort(SerialPortName, 9600, Parity.None, 8, StopBits.One);
            try
            {
                try
                {
                    SerialPort1.Open();
                }
                catch (UnauthorizedAccessException UnAuthorisedError)
                {
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\IOError.txt", UnAuthorisedError.ToString());
                    Environment.Exit(0);
                }
                catch(Exception err)
                {
                    File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\IOError.txt", err.ToString());
                    Environment.Exit(0);
                }

                int Counter = 0;
                // Output files are reset first so values from an earlier run are never left behind
                // when no valid burst arrives, and an earlier run's IOError.txt no longer reports failure.
                File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\IOError.txt");
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\Latitude.txt"," ");
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\Longitude.txt", " ");
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\GPSData.txt", " ");
                while (true)
                {
                    // ReadExisting returns only what is already buffered, which may be empty or
                    // part of a burst; a burst split across two reads fails the check below.
                    string answer =  SerialPort1.ReadExisting();
                    Counter++;
                    if (answer.StartsWith("$GNGSA")==true && answer.Contains("$GPRMC") == true && answer.Contains("$GPGSV") == true && answer.Contains("$PQXFI") == true && answer.Contains("$GPGSA") == true && answer.Contains("$GNGSA") == true)
                    {
                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\GPSData.txt", answer);
                        Thread.Sleep(200);
                        StreamReader file = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\GPSData.txt");
                        // Every qualifying $GPRMC line overwrites both files, so the last one in
                        // the burst is the one kept.
                        while ((line = file.ReadLine()) != null)
                        {
                            if (line.StartsWith("$GPRMC") == true)
                            {
                                string[] LineValues =line.Split(',');
                                // Indexes 3 to 6 are read, so the line needs at least seven
                                // fields.
                                if (LineValues.Length > 6)
                                {
                                    int LatitudeLength = LineValues[3].Length + LineValues[4].Length;
                                    int LongitudeLength = LineValues[5].Length + LineValues[6].Length;

                                    // The length test rejects empty fields: "4807.038" plus "N"
                                    // gives 9 and passes, while "" plus "" gives 0 and is skipped,
                                    // leaving the earlier single-space placeholder.
                                    if (LatitudeLength > 7 && LongitudeLength > 7)
                                    {
                                        string Latitude = (LineValues[3] + " " + LineValues[4]);
                                        string Longitude = (LineValues[5] + " " + LineValues[6]);

                                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\Latitude.txt", Latitude);
                                        Thread.Sleep(200);
                                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\Longitude.txt",Longitude);
                                    }
                                }
                            }

                        }
                        file.Close();
                        // The loop ends after the first matching burst even if it held no usable
                        // $GPRMC line.
                        break;
                    
                    }
                    Thread.Sleep(500);
                    // Counter reaches 26 after 26 reads, so with 500 ms sleeps the search gives up
                    // after about 13 seconds.
                    if (Counter > 25)
                    {
                        break;
                    }
                }

                SerialPort1.Close();
                Environment.Exit(0);
            }
            catch (IOException err)
            {
                // Catches IOException from the reads and file writes above and records it before
                // exiting.
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "\\IOError.txt", err.ToString());
                Environment.Exit(0);
            }
           
        }
    }
}

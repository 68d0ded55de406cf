/*
 * Drives a wake-on-LAN window. At start-up it reads WakeOnLanTool.ini beside the executable for
 * the host-list folder, subnet mask, language, sorting and all user-visible texts. It then fills
 * the host combo box from computers.txt and restores the last woken host from the user's
 * application-data folder. Wake-up resolves the chosen name by DNS, derives the broadcast address
 * from the configured mask and starts wol.exe with the MAC address and broadcast address. Ping and
 * Remote desktop start ping.exe or WaitForRdp.cmd. Each action writes a timestamped line into the
 * output box through logg.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Controls.Primitives;

namespace WakeOnLanTool
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dotted IPv4 mask parsed on each wake-up; with the default, the broadcast address keeps
        /// the first three bytes of the host's address.
        /// </summary>
        public string gl_SubnetMask = "255.255.255.0";
        /// <summary>
        /// Folder holding computers.txt, without a trailing backslash; if the ini leaves it empty,
        /// the constructor falls back to owndir.
        /// </summary>
        public string gl_ComputersPath = "";
        public string WakeOnLanTool_Language = "german";
        public string domain = "";
        public bool gl_Sorting = true;
        public string version = "";
        public string gl_TextTitle = "WakeOnLanTool";
        public string gl_TextSelectPc = "Select a PC name:";
        public string gl_TextButtonWakeup = "Wake up";
        public string gl_TextButtonWakeupTooltip = "Turns the computer on";
        public string gl_TextButtonPing = "Ping";
        public string gl_TextButtonPingTooltip = "Performs a ping";
        public string gl_TextButtonRdp = "Remote desktop";
        public string gl_TextButtonRdpTooltip = "Establishes a remote desktop connection";
        public string gl_TextMenuFile = "File";
        public string gl_TextMenuFileExit = "Exit";
        public string gl_TextMenuHelp = "Help";
        public string gl_TextMenuHelpHelp = "WakeOnLanTool Help";
        public string gl_TextMenuHelpAbout = "About WakeOnLanTool";
        /// <summary>
        /// The message templates below can be overridden from the ini. Their %hostname% and
        /// %macaddress% placeholders are filled with string.Replace just before logging or display.
        /// </summary>
        public string gl_TextWakeup = "Waking up %hostname% with MAC address %macaddress%";
        public string gl_TextResolutionErrorTitle = "Unknown computer";
        public string gl_TextResolutionError = "The IP address of %hostname% could not be determined. Either the PC does not exist or there is no network connection.";
        public string gl_TextUnknownMacAddress = "<unknown>";
        public string gl_TextNoResponse = "%hostname% does NOT respond to ping";
        public string gl_TextNotTurnedOn = "%hostname% is probably not turned on";
        public string gl_TextPingSuccess = "Ping successful - %hostname% is responding";
        public string gl_TextRdpConnection = "Establishing remote desktop connection to %hostname%";
        /// <summary>
        /// Holds the current directory only until the constructor replaces it with the executable's
        /// folder.
        /// </summary>
        public string owndir = Environment.CurrentDirectory;
        private string username = Environment.UserName;
        /// <summary>
        /// Roaming application-data folder; the remembered-host file lives here, so it belongs to
        /// each user.
        /// </summary>
        private string SavedHostnamePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public MainWindow()
        {
            InitializeComponent();
            domain = Environment.UserDomainName;
            version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // For users in this one fixed domain, the help menu item is disabled.
            if (domain.ToLower() == "zenriro")
            {
                MenuItemHelp.IsEnabled = false;
            }
            //dirname der .exe ermitteln
            string pad = Assembly.GetExecutingAssembly().Location;
            // Cuts the assembly path at its last backslash, so "C:\Tools\WakeOnLanTool.exe" gives
            // "C:\Tools". A path without a backslash leaves the current directory in place.
            int len = pad.LastIndexOf("\\");
            if (len > -1)
            {
                owndir = pad.Substring(0, len);
            }
            // The ini has to be read before computers.txt, because it supplies both the folder and
            // the sorting switch.
            ReadIni("WakeOnLanTool.ini");
            if (gl_ComputersPath.Trim() == "")
            {
                gl_ComputersPath = owndir;
            }
            try
            {
                ReadComputersTxt();
            }
            catch
            {
                // Any failure to read computers.txt, such as a missing file, leads to CreateTxt;
                // the combo box then stays without listed hosts.
                CreateTxt();
            }
            // Runs last, so the remembered host is added after the listed hosts and becomes the
            // combo box text.
            LoadLastHost();
        }

        /// <summary>
        /// Offers each non-blank line to every key, so a later line with the same key overrides an
        /// earlier one. A read error is swallowed: values read up to that point are kept, and the
        /// rest stay at their defaults.
        /// </summary>
        private void ReadIni(string IniName)
        {
            string line1 = "";
            string Sorting = "";
            try
            {
                Encoding ansi = Encoding.GetEncoding(1252);
                StreamReader IniReader = new StreamReader(owndir + "\\" + IniName, ansi);
                while (IniReader.Peek() != -1)
                {
                    line1 = IniReader.ReadLine();
                    if (line1.Trim() != "")
                    {
                        gl_ComputersPath = GetIniLine(line1, "ComputersPath", gl_ComputersPath);
                        // TrimEnd('\\') removes all trailing backslashes, so "D:\data\\" becomes
                        // "D:\data" before "\computers.txt" is appended.
                        if (gl_ComputersPath.EndsWith("\\"))
                        {
                            gl_ComputersPath = gl_ComputersPath.TrimEnd('\\');
                        }
                        gl_ComputersPath = gl_ComputersPath.TrimEnd();
                        gl_SubnetMask = GetIniLine(line1, "subnetmask", gl_SubnetMask);
                        WakeOnLanTool_Language = GetIniLine(line1, "Language", WakeOnLanTool_Language);
                        Sorting = GetIniLine(line1, "sorting", Sorting);
                        gl_TextTitle = GetIniLine(line1, "TextTitle", gl_TextTitle);
                        gl_TextSelectPc = GetIniLine(line1, "TextSelectPc", gl_TextSelectPc);
                        gl_TextButtonWakeup = GetIniLine(line1, "TextButtonWakeup", gl_TextButtonWakeup);
                        gl_TextButtonWakeupTooltip = GetIniLine(line1, "TextButtonWakeupTooltip", gl_TextButtonWakeupTooltip);
                        gl_TextButtonPing = GetIniLine(line1, "TextButtonPing", gl_TextButtonPing);
                        gl_TextButtonPingTooltip = GetIniLine(line1, "TextButtonPingTooltip", gl_TextButtonPingTooltip);
                        gl_TextButtonRdp = GetIniLine(line1, "TextButtonRdp", gl_TextButtonRdp);
                        gl_TextButtonRdpTooltip = GetIniLine(line1, "TextButtonRdpTooltip", gl_TextButtonRdpTooltip);
                        gl_TextMenuFile = GetIniLine(line1, "TextMenuFile", gl_TextMenuFile);
                        gl_TextMenuFileExit = GetIniLine(line1, "TextMenuFileExit", gl_TextMenuFileExit);
                        gl_TextMenuHelp = GetIniLine(line1, "TextMenuHelp", gl_TextMenuHelp);
                        gl_TextMenuHelpHelp = GetIniLine(line1, "TextMenuHelpHelp", gl_TextMenuHelpHelp);
                        gl_TextMenuHelpAbout = GetIniLine(line1, "TextMenuHelpAbout", gl_TextMenuHelpAbout);
                        gl_TextWakeup = GetIniLine(line1, "TextWakeup", gl_TextWakeup);
                        gl_TextResolutionErrorTitle = GetIniLine(line1, "TextResolutionErrorTitle", gl_TextResolutionErrorTitle);
                        gl_TextResolutionError = GetIniLine(line1, "TextResolutionError", gl_TextResolutionError);
                        gl_TextUnknownMacAddress = GetIniLine(line1, "TextUnknownMacAddress", gl_TextUnknownMacAddress);
                        gl_TextNoResponse = GetIniLine(line1, "TextNoResponse", gl_TextNoResponse);
                        gl_TextNotTurnedOn = GetIniLine(line1, "TextNotTurnedOn", gl_TextNotTurnedOn);
                        gl_TextPingSuccess = GetIniLine(line1, "TextPingSuccess", gl_TextPingSuccess);
                        gl_TextRdpConnection = GetIniLine(line1, "TextRdpConnection", gl_TextRdpConnection);
                    }
                }
                IniReader.Close();
            }
            catch (Exception)
            { }
            // Only "no" (any case) turns sorting off; a missing or other value keeps it on.
            if (Sorting.ToLower() == "no")
            {
                gl_Sorting = false;
            }
            // The UI captions are applied even when the ini was missing, in which case the
            // built-in defaults are shown.
            Title = gl_TextTitle;
            LabelSelectPc.Content = gl_TextSelectPc;
            ButtonWakeup.Content = gl_TextButtonWakeup;
            ButtonWakeup.ToolTip = gl_TextButtonWakeupTooltip;
            ButtonPing.Content = gl_TextButtonPing;
            ButtonPing.ToolTip = gl_TextButtonPingTooltip;
            ButtonRdp.Content = gl_TextButtonRdp;
            ButtonRdp.ToolTip = gl_TextButtonRdpTooltip;
            MenuItemFile.Header = gl_TextMenuFile;
            MenuItemExit.Header = gl_TextMenuFileExit;
            MenuItemEdit.Header = gl_TextMenuHelp;
            MenuItemHelp.Header = gl_TextMenuHelpHelp;
            MenuItemAbout.Header = gl_TextMenuHelpAbout;
        }

        /// <summary>
        /// Splits at the first '=' and compares the trimmed key without regard to case. The value
        /// is everything after the '=' and is not trimmed, so "Language = german" yields " german".
        /// Lines starting with '=' or lacking one return oldvalue unchanged.
        /// </summary>
        private string GetIniLine(string line1, string key, string oldvalue)
        {
            string Outtext = oldvalue;
            int gleich = line1.IndexOf("=");
            if ((gleich > 0) && (line1.Substring(0, gleich).Trim().ToLower() == key.ToLower()))
            {
                Outtext = line1.Substring(gleich + 1);
            }
            return Outtext;
        }

        /// <summary>
        /// Takes the text before the first tab of each line as a host name. Lines without a tab, or
        /// starting with one, are skipped. Items are added only after the whole file was read, so a
        /// read error adds none.
        /// </summary>
        private void ReadComputersTxt()
        {
            List<string> MyList = new List<string>();
            using (StreamReader reader = new StreamReader(gl_ComputersPath + "\\computers.txt"))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string Hostname;
                    int tab1 = line.IndexOf('\t');
                    if (tab1 > 0)
                    {
                        Hostname = line.Substring(0, tab1);
                        MyList.Add(Hostname);
                    }
                }
            }
            if (gl_Sorting)
            {
                //alphanumerisch sortieren
                MyList.Sort();
            }
            foreach (var i in MyList)
            {
                ComboBoxHostname.Items.Add(i);
            }
        }

        /// <summary>
        /// If the file is missing it is created empty; if it exists it is overwritten with a single
        /// empty line.
        /// </summary>
        private void CreateTxt()
        {
            string path = gl_ComputersPath + "\\computers.txt";
            if (!File.Exists(path))
            {
                // Create a file to write to.
                File.Create(path).Close();
            }
            else
            {
                StreamWriter log = new StreamWriter(path);
                log.WriteLine("");
                log.Close();
            }
        }

        /// <summary>
        /// Overwrites the file with the current combo box text on each wake-up, even before the
        /// name has been resolved.
        /// </summary>
        private void SaveLastHost()
        {
            string path = SavedHostnamePath + "\\WakeOnLanTool_RememberedHost.txt";
            if (!File.Exists(path))
            {
                // Create a file to write to.
                File.Create(path).Close();
            }
            if (File.Exists(path))
            {
                StreamWriter log = new StreamWriter(path);
                log.WriteLine(ComboBoxHostname.Text);
                log.Close();
            }
        }

        /// <summary>
        /// Each line is added as an item and set as the text, so the last line wins. A missing file
        /// is ignored.
        /// </summary>
        private void LoadLastHost()
        {
            try
            {
                using (StreamReader reader = new StreamReader(SavedHostnamePath + "\\WakeOnLanTool_RememberedHost.txt"))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        ComboBoxHostname.Items.Add(line);
                        ComboBoxHostname.Text = line;
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonRdp_Click(object sender, RoutedEventArgs e)
        {
            string Hostname = ComboBoxHostname.Text;
            string mytext2 = gl_TextRdpConnection.Replace("%hostname%", Hostname);
            logg(mytext2);
            if (IsPlainHostname(Hostname))
            {
                // The host name is appended to a cmd.exe command line only after IsPlainHostname
                // accepted it; the log line is written either way.
                System.Diagnostics.Process.Start("cmd.exe", "/c \"" + owndir + "\\WaitForRdp.cmd\" " + Hostname);
            }
        }

        /// <summary>
        /// Accepts only letters, digits (Unicode ones included), '.', '-' and '_', so spaces,
        /// quotes and shell operators are rejected. An empty string returns true.
        /// </summary>
        private static bool IsPlainHostname(string hostname)
        {
            foreach (char c in hostname)
            {
                if (!char.IsLetterOrDigit(c) && c != '.' && c != '-' && c != '_')
                {
                    return false;
                }
            }
            return true;
        }

        private void ButtonWakeUp_Click(object sender, RoutedEventArgs e)
        {
            SaveLastHost();
            string Hostname = ComboBoxHostname.Text;
            string BroadcastAddr;
            string MacAddr = gl_TextUnknownMacAddress;
            string mytext1;
            try
            {
                // Only the first DNS address is used. If that address is IPv6, its length differs
                // from the IPv4 mask, GetBroadcastAddress throws, and the error message is shown.
                string MyIp = System.Net.Dns.GetHostByName(Hostname).AddressList[0].ToString();
                //Brodcast rechnen
                //Aus der IP-Adresse eines Hosts z.B. 192.168.1.2 die Brodcast in diesem Fall 192.168.1.255 ausrechnen
                IPAddress MyIpAddress = IPAddress.Parse(MyIp);
                IPAddress MySubnetMask = IPAddress.Parse(gl_SubnetMask);
                BroadcastAddr = GetBroadcastAddress(MyIpAddress, MySubnetMask).ToString();
                using (StreamReader reader = new StreamReader(gl_ComputersPath + "\\computers.txt"))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int tab1 = line.IndexOf('\t');
                        // The MAC address is taken after the last tab, so any middle columns are
                        // ignored. For a line with one tab, the MAC is the second column.
                        int tab2 = line.LastIndexOf('\t');
                        if (tab1 > 0)
                        {
                            string tempHostname = line.Substring(0, tab1);
                            if (Hostname.ToLower() == tempHostname.ToLower())
                            {
                                MacAddr = line.Substring(tab2 + 1);
                                // wol.exe is started once for every line whose name matches,
                                // compared without regard to case.
                                System.Diagnostics.Process.Start(owndir + "\\wol.exe", MacAddr + " " + BroadcastAddr);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Shows the resolution error for any failure in the block, including a bad mask, a
                // missing computers.txt or a missing wol.exe.
                MessageBox.Show(gl_TextResolutionError.Replace("%hostname%", Hostname), gl_TextResolutionErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Logged in every case; the MAC address stays the unknown placeholder if no line
            // matched or resolution failed.
            mytext1 = gl_TextWakeup.Replace("%hostname%", Hostname);
            mytext1 = mytext1.Replace("%macaddress%", MacAddr);
            logg(mytext1);
        }

        private void ButtonPing_Click(object sender, RoutedEventArgs e)
        {
            //Ping
            string Hostname = ComboBoxHostname.Text;
            try
            {
                // Opens a continuous external ping (-t). The Send call below is a separate single
                // ping that blocks the window until it returns.
                System.Diagnostics.Process.Start("ping.exe", Hostname + " -t");
                Ping myPing = new Ping();
                PingReply reply = myPing.Send(Hostname);
                string mytext1 = gl_TextPingSuccess.Replace("%hostname%", Hostname);
                if (reply.Status == IPStatus.Success)
                {
                    logg(mytext1);
                }
                else
                {
                    LoggNoResponse(Hostname);
                }
                string MyIp = System.Net.Dns.GetHostByName(Hostname).AddressList[0].ToString();
            }
            catch
            {
                // Exceptions, for example an unresolvable name, are reported in the same way as a
                // missing reply.
                LoggNoResponse(Hostname);
            }
        }

        private void LoggNoResponse(string MyHostname)
        {
            string mytext1 = gl_TextNoResponse.Replace("%hostname%", MyHostname);
            string mytext2 = gl_TextNotTurnedOn.Replace("%hostname%", MyHostname);
            logg(mytext1);
            logg(mytext2);
        }

        private void MenuItemBeenden_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process at once with exit code 0, unlike ButtonClose_Click, which closes
            // the window normally.
            System.Environment.Exit(0);
        }

        private void msg(string toshow)
        {
            MessageBox.Show(toshow);
        }

        public void logg(String MyText)
        {
            // Each entry is DateTime.Now in the current culture's format, three spaces and the
            // text. The whole box text is rebuilt on every call.
            TextBoxAusgabe.Text = (TextBoxAusgabe.Text + System.DateTime.Now + "   " + MyText + "\n");
            TextBoxAusgabe.ScrollToEnd();
        }

        private void MenuItemHelp_Click(object sender, RoutedEventArgs e)
        {
            if (WakeOnLanTool_Language == "german")
            {
                System.Diagnostics.Process.Start("http://de.wol-help.example/wakeonlantool-hilfe.html");
            }
            else
            {
                System.Diagnostics.Process.Start("http://www.wol-help.example/wakeonlantool-help.html");
            }
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            // The AboutDlgBox constructor makes the main window its owner.
            AboutDlgBox dlg = new AboutDlgBox();
            dlg.TextBoxMessage1.Text = "WakeOnLanTool " + version;
            if (domain.ToLower() == "zenriro")
            {
                dlg.LabelCopyright.Content = "von Erika Beispiel 2022";
                dlg.TextBlockMoreTools.Visibility = System.Windows.Visibility.Hidden;
                dlg.TextBlockMoreTools.IsEnabled = false;
            }
            dlg.TextBlockMoreTools.Text = "More tools...";
            // Show dialog as a modal dialog
            dlg.ShowDialog();
        }

        /// <summary>
        /// Aus der IP-Adresse eines Hosts z.B. 192.168.1.2 die Broadcast-Adresse in diesem Fall 192.168.1.255 ausrechnen
        /// </summary>
        /// <param name="address"></param>
        /// <param name="subnetMask"></param>
        /// <returns></returns>
        public IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Length of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }
    }
}

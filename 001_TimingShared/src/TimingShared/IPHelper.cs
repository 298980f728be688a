/*
 * Finds this machine's IPv4 addresses and decides whether an address lies in a private or loopback
 * range.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;

namespace TimingShared
{
    public class IPHelper
    {
        public static string sIP;

        /// <summary>
        /// Resolves the host's own name and keeps only IPv4 entries. A lookup failure is written to
        /// the console, and whatever was gathered is still returned, possibly an empty list.
        /// </summary>
        public static List<IPAddress> GetAddressList()
        {
            string hostName = "";
            List<IPAddress> addresses = new List<IPAddress>();

            try
            {
                hostName = Dns.GetHostName(); // local computer name
                IPAddress[] hostEntry = Dns.GetHostEntry(hostName).AddressList;
                for (int i = 0; i < hostEntry.Length; i++)
                {
                    if (hostEntry[i].AddressFamily == AddressFamily.InterNetwork)
                        addresses.Add(hostEntry[i]);
                }
            }
            catch (SocketException se)
            {
                Console.WriteLine("{0} ({1})", se.Message, hostName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}.", ex.Message);
            }

            return addresses;
        }

        /// <summary>
        /// Works on the dotted text. A first octet of 10 always counts. A first octet of 172 counts
        /// when the second octet is 16 through 31, so 20 counts and 32 does not. A first octet of
        /// 192 needs a second octet of 168, and the loopback address also counts.
        /// </summary>
        public static bool IsPrivate(IPAddress address)
        {
            string n = address.ToString();
            string[] q = n.Split('.');
            bool isPrivate = false;
            if (q[0] == "10")
                isPrivate = true;
            else if (q[0] == "172")
            {
                int second = Convert.ToInt32(q[1]);
                if (second >= 16 && second < 32)
                    isPrivate = true;
            }
            else if (q[0] == "192")
            {
                if (q[1] == "168")
                    isPrivate = true;
            }
            else if (n == "127.0.0.1")
                isPrivate = true;

            return isPrivate;
        }
    }

}

/*
 * Helpers the services call while they handle a request: the client's IP address and, when the
 * local ARP table lists it, its MAC address; the user's KYC state and the balance cap that goes
 * with it; removal of symbols from text; and a weekend test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using Talberex.Int.Model;

namespace Talberex.Int.Script
{
    /// <summary>
    /// Helpers shared by the services: the calling client's address, the user's balance tier and text clean-up.
    /// </summary>
    public static class Utils
    {
        public static string GetUserIP()
        {
            // Outside a WCF call there is no context, so the method answers null; it also answers
            // null when the message carries no remote endpoint.
            OperationContext context = OperationContext.Current;
            object property;
            if (context == null || !context.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out property))
            {
                return null;
            }
            return ((RemoteEndpointMessageProperty)property).Address;
        }

        public static string GetUserMAC()
        {
            IPAddress ip;
            // The ARP table exists only on Linux, so elsewhere the method answers null.
            if (!IPAddress.TryParse(GetUserIP() ?? "", out ip) || !File.Exists("/proc/net/arp"))
            {
                return null;
            }
            if (ip.IsIPv4MappedToIPv6)
            {
                ip = ip.MapToIPv4();
            }
            // The rows after the header hold IP, HW type, flags, MAC, mask and device, and flags
            // 0x0 mark an incomplete entry. Only clients on the same link appear in the table.
            foreach (string line in File.ReadAllLines("/proc/net/arp").Skip(1))
            {
                string[] entry = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (entry.Length >= 4 && entry[0] == ip.ToString() && entry[2] != "0x0")
                {
                    return entry[3];
                }
            }
            return null;
        }

        public static bool checkVerifiedUser(string userId)
        {
            using (TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING))
            {
                // A user counts as verified when at least one KYC row is approved and not
                // rejected.
                return db.tblM_User_KYC.Any(p => p.UserID == userId && p.isApproved == 1 && p.isRejected == 0);
            }
        }

        public static double getMaxBalance(bool verified)
        {
            string type = verified ? "Premium" : "Normal";
            using (TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING))
            {
                // First throws when no limit row of that type exists.
                return (double)db.tblM_User_Balance_Limit.Where(p => p.Type == type).Select(p => p.MaxBalance).First();
            }
        }

        public static string deleteSymbols(string text)
        {
            // Keeps only ASCII letters, digits and spaces, so "Jl. Merdeka #5" becomes "Jl Merdeka
            // 5".
            return Regex.Replace(text, "[^A-Za-z0-9 ]", "");
        }

        public static bool isWeekend()
        {
            // DateTime.Now follows the host's local time zone.
            DayOfWeek today = DateTime.Now.DayOfWeek;
            return today == DayOfWeek.Saturday || today == DayOfWeek.Sunday;
        }
    }
}

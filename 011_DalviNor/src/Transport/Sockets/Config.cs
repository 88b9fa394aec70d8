/*
 * Fixed settings for the socket transport: connections count as bidirectional, and the host name
 * is the lower-cased local DNS name.
 */
using System;
using System.Net;

namespace DalviNor.Transport.Sockets
{
    static class Config
    {
        public static bool ConnectionBidirectional
        {
            get { return true; }
        }

		public static string Hostname {
			get {
				return Dns.GetHostName().ToLower();
			}
		}
    }
}

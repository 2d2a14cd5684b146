// Starts the stand-ins for the outside servers on loopback: the carrier web service and the GLS
// Unibox. Usage: Stubs.exe [carrier URL prefix] [GLS address:port]
using System;
using System.Net;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var carrierPrefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            var gls = (args.Length > 1 ? args[1] : "127.0.0.1:3030").Split(':');

            using (new CarrierService(carrierPrefix))
            using (new GlsUnibox(IPAddress.Parse(gls[0]), int.Parse(gls[1])))
            {
                Console.WriteLine("Carrier web service stand-in at " + carrierPrefix + ", GLS Unibox stand-in at " + gls[0] + ":" + gls[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

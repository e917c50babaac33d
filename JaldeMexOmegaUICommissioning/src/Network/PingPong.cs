/*
 * Sends one ICMP echo and returns true only for a Success reply. A timeout or other non-success
 * status gives false, and a PingException is rethrown unchanged.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace JaldeMex.Omega.UI.Commissioning.Network
{
    public class PingPong
    {
        public static async Task<bool> PingHost(string nameOrAddress)
        {
            using var pinger = new Ping();
            try
            {
                var reply = await pinger.SendPingAsync(nameOrAddress);
                return reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                throw;
            }
        }
    }
}

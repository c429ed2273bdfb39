/*
 * Decides whether an IPv4 address lies on the same subnet as this machine. IsLanIp walks every
 * network interface that is up and takes each IPv4 unicast address that has a mask. It asks
 * CheckMask whether the target matches that address under its mask, and the first match ends the
 * search with true.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SOLVALIN.ConnectionString
{
    /// <summary>
    ///  Ip address helper static class
    /// </summary>
    public static class IpHelper
    {
        /// <summary>
        /// Check whether given ip if from local area network
        /// </summary>
        /// <returns>
        /// returns True - if given ip from local address, otherwise False.
        /// </returns>
        public static bool IsLanIp(IPAddress address)
        {
            bool ip =
                NetworkInterface
                    .GetAllNetworkInterfaces()
                    .Where(p => p.OperationalStatus == OperationalStatus.Up)
                    .Any(
                        adapter =>
                        {
                            IPInterfaceProperties properties = adapter.GetIPProperties();
                            return properties.UnicastAddresses.Where(uniCast => uniCast.IPv4Mask != null && uniCast.Address.AddressFamily == AddressFamily.InterNetwork).Any(
                                    uniCast =>
                                    {
                                        if (CheckMask(uniCast.Address, uniCast.IPv4Mask, address))
                                        {
                                            return true;
                                        }

                                        return false;
                                    });
                        });

            return ip;
        }

        /// <summary>
        /// Compares the two addresses byte by byte after ANDing each byte with the mask byte. Mask
        /// byte 255 keeps the whole byte and 0 drops it, so address byte 5 and target byte 9 under
        /// mask 0 both become 0 and match. Arrays of different lengths, such as a 16-byte IPv6
        /// target against a 4-byte mask, give false.
        /// </summary>
        private static bool CheckMask(IPAddress address, IPAddress mask, IPAddress target)
        {
            if (mask == null)
            {
                return false;
            }

            byte[] ba = address.GetAddressBytes();
            byte[] bm = mask.GetAddressBytes();
            byte[] bb = target.GetAddressBytes();

            if (ba.Length != bm.Length
                || bm.Length != bb.Length)
            {
                return false;
            }

            for (int i = 0; i < ba.Length; i++)
            {
                int p = bm[i];

                var m = ba[i] & p;
                var n = bb[i] & p;

                if (m != n)
                {
                    return false;
                }
            }

            return true;
        }
    }
}

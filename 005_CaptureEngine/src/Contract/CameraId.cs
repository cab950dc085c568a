/*
 * Builds a camera identifier string: TcpIp links get an IP prefix, and every other link type gets
 * USB.
 */
namespace CaptureEngine.Contract
{
    public static class CameraId
    {
        public static string Generate(LinkType linkType, string idString)
        {
            return linkType == LinkType.TcpIp ? $"IP:{idString}" : $"USB:{idString}";
        }
    }
}

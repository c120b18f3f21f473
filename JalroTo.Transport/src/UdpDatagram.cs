/*
 * Type codes that UdpProtocol writes as the first byte of each datagram.
 */
namespace JalroTo.Transport
{
	public enum UdpDatagram : byte
	{
		None,
		Ping,
		Controls,
		World,
		LocalSearch,
		LocalSearchAnswer,
		Unknown
	}
}

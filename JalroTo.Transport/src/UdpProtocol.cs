/*
 * Packs and unpacks the game's UDP datagrams. Every datagram starts with a one-byte UdpDatagram
 * type and an 8-byte Int64 timestamp. The GetBytes overloads write that header and then the body
 * with BinaryWriter. The Get*Datagram methods skip the header and read the same fields back, in
 * the same order, with BinaryReader. Callers first check GetDatagramType to pick the matching
 * reader. The local-search parsers check for an exact length and return null on any mismatch or
 * error, while the other readers let exceptions from short input propagate.
 */
using System;
using System.IO;
using System.Net;

namespace JalroTo.Transport
{
	public class UdpProtocol
	{
		public UdpDatagram GetDatagramType(Byte[] datagram)
		{
			// Reads only the first byte. An empty array throws, and an unknown byte comes back as
			// an unnamed enum value.
			return (UdpDatagram)datagram[0];
		}

		public const int LocalSearchPort = 8072;
		
		/// <summary>
		/// Every reader starts its MemoryStream at this offset, so bodies begin at byte 9.
		/// </summary>
		public const int MandatoryDatagramBytesCount = 1 + 8; // datagram type + timestamp

		public ControlsDatagram GetControlsDatagram(byte[] datagram)
		{
			var result = new ControlsDatagram();
			// Read-only view over the bytes after the header. A datagram shorter than 9 bytes
			// gives a negative count and throws, and reading past the end throws
			// EndOfStreamException.
			using (var stream = new MemoryStream(datagram, MandatoryDatagramBytesCount, datagram.Length - MandatoryDatagramBytesCount, false, false))
			using (var reader = new BinaryReader(stream))
			{
				result.SessionId = reader.ReadInt32();
				// Field order must mirror ControlState.Write in GetBytes(ControlsDatagram).
				result.ControlState = VesselControlState.Read(reader);
			}
			return result;
		}

		public LocalSearchAnswerDatagram GetLocalSearchAnswerDatagram(byte[] datagram)
		{
			// Requires exactly 9 + 6 = 15 bytes. Any other length returns null without parsing.
			if (datagram.Length == MandatoryDatagramBytesCount + LocalSearchAnswerDatagram.Length)
			{
				try
				{
					var result = new LocalSearchAnswerDatagram();
					using (var stream = new MemoryStream(datagram, MandatoryDatagramBytesCount, datagram.Length - MandatoryDatagramBytesCount, false, false))
					using (var reader = new BinaryReader(stream))
					{
						// Always reads 4 bytes, so only IPv4 endpoints round-trip.
						var ipBytes = reader.ReadBytes(4);
						// Read little-endian, matching the BinaryWriter port write in GetBytes.
						var port = reader.ReadUInt16();
						result.Address = new IPEndPoint(new IPAddress(ipBytes), port);
					}
					return result;
				}
				catch (Exception)
				{
				}
			}
			// Reached on a wrong length or on any parse failure.
			return null;
		}

		public LocalSearchDatagram GetLocalSearchDatagram(byte[] datagram)
		{
			if (datagram.Length == MandatoryDatagramBytesCount + LocalSearchDatagram.Length)
			{
				try
				{
					var result = new LocalSearchDatagram();
					using (var stream = new MemoryStream(datagram, MandatoryDatagramBytesCount, datagram.Length - MandatoryDatagramBytesCount, false, false))
					using (var reader = new BinaryReader(stream))
					{
						// The length check above guarantees these 5 bytes are present.
						var magicBytes = reader.ReadBytes(LocalSearchDatagram.Length);
						// Compares against the default MagicBytes of the freshly created result.
						if (magicBytes[0] != result.MagicBytes[0] ||
							magicBytes[1] != result.MagicBytes[1] ||
							magicBytes[2] != result.MagicBytes[2] ||
							magicBytes[3] != result.MagicBytes[3] ||
							magicBytes[4] != result.MagicBytes[4])
						{
							return null;
						}
					}
					return result;
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		public byte[] GetBytes(ControlsDatagram controlsDatagram, Int64 timestamp)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((byte)UdpDatagram.Controls);
				// GetTimestamp later reads these 8 bytes back starting at offset 1.
				writer.Write(timestamp);

				writer.Write(controlsDatagram.SessionId);
				controlsDatagram.ControlState.Write(writer);

				return stream.ToArray();
			}
		}

		public byte[] GetBytes(LocalSearchAnswerDatagram datagram, Int64 timestamp)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((byte)UdpDatagram.LocalSearchAnswer);
				writer.Write(timestamp);

				// Writes 4 bytes for IPv4 and 16 for IPv6. Only the 4-byte form passes the
				// receiver's 15-byte length check.
				writer.Write(datagram.Address.Address.GetAddressBytes());
				writer.Write((ushort)datagram.Address.Port);

				return stream.ToArray();
			}
		}

		public byte[] GetBytes(LocalSearchDatagram datagram, Int64 timestamp)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((byte)UdpDatagram.LocalSearch);
				writer.Write(timestamp);

				// Any change to the array's length breaks the receiver's exact 14-byte check.
				writer.Write(datagram.MagicBytes);

				return stream.ToArray();
			}
		}

		public byte[] GetBytes(PingDatagram datagram, Int64 timestamp)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((byte)UdpDatagram.Ping);
				writer.Write(timestamp);

				writer.Write(datagram.SessionId);

				return stream.ToArray();
			}
		}

		/// <summary>
		/// version picks the time layout. 0 writes GameTime alone as an 8-byte double, 1 writes
		/// GameTime and ServerTime as 4-byte singles, and any other value writes no time.
		/// </summary>
		public byte[] GetBytes(WorldDatagram worldDatagram, Int64 timestamp, int version)
		{
			using (var stream = new MemoryStream())
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write((byte)UdpDatagram.World);
				writer.Write(timestamp);

				writer.Write(worldDatagram.GameEventsCount);
				if (version == 0) { 
					writer.Write((double)worldDatagram.GameTime);
				} else if (version == 1) {
					writer.Write(worldDatagram.GameTime);
					writer.Write(worldDatagram.ServerTime);
				}

				// GetWorldDatagram reads this count back as a UInt16.
				writer.Write((UInt16)worldDatagram.Vessels.Length);
				foreach (var vesselInfo in worldDatagram.Vessels)
				{
					writer.Write(vesselInfo.Id);
					vesselInfo.ControlState.Write(writer);
					writer.Write(vesselInfo.SpinnakerPosition);
					writer.Write(vesselInfo.FreeSailsPosition);
					writer.Write(vesselInfo.Velocity);
					writer.Write(vesselInfo.AngleToWind);
					writer.Write(vesselInfo.HeelingAngle);
					writer.Write(vesselInfo.AngularVelocity);
					// Values are written back to back with no count. The reader relies on
					// VesselInfo.RawPositionLength.
					foreach(var pos in vesselInfo.RawPosition) {
						writer.Write(pos);
					}
				}

				return stream.ToArray();
			}
		}

		public PingDatagram GetPingDatagram(byte[] datagram)
		{
			var result = new PingDatagram();
			// Reads the 4-byte session id right after the 9-byte header. Arrays shorter than 13
			// bytes throw.
			result.SessionId = BitConverter.ToInt32(datagram, MandatoryDatagramBytesCount);
			return result;
		}

		public WorldDatagram GetWorldDatagram(byte[] datagram)
		{
			var result = new WorldDatagram();
			using (var stream = new MemoryStream(datagram, MandatoryDatagramBytesCount, datagram.Length - MandatoryDatagramBytesCount, false, false))
			using (var reader = new BinaryReader(stream))
			{
				result.GameEventsCount = reader.ReadInt32();
				// Assumes the version 1 time layout: two 4-byte singles.
				result.GameTime = reader.ReadSingle();
				result.ServerTime = reader.ReadSingle();
				int vesselInfoCount = reader.ReadUInt16();
				result.Vessels = new VesselInfo[vesselInfoCount];
				for (int i = 0; i < vesselInfoCount; i++)
				{
					var vesselInfo = new VesselInfo();
					vesselInfo.Id = reader.ReadUInt16();
					vesselInfo.ControlState = VesselControlState.Read(reader);
					vesselInfo.SpinnakerPosition = reader.ReadSingle();
					vesselInfo.FreeSailsPosition = reader.ReadSingle();
					vesselInfo.Velocity = reader.ReadSingle();
					vesselInfo.AngleToWind = reader.ReadSingle();
					vesselInfo.HeelingAngle = reader.ReadSingle();
					vesselInfo.AngularVelocity = reader.ReadSingle();
					for (int j = 0; j < VesselInfo.RawPositionLength; j++) {
						// The existing RawPosition array is filled in place, so VesselInfo must
						// allocate it with at least RawPositionLength slots.
						vesselInfo.RawPosition[j] = reader.ReadSingle();
					}

					result.Vessels[i] = vesselInfo;
				}
			}
			return result;
		}

		public Int64 GetTimestamp(Byte[] datagram)
		{
			// Arrays shorter than 9 bytes throw.
			return BitConverter.ToInt64(datagram, 1); //8 bytes after datagram type byte
		}
	}
}

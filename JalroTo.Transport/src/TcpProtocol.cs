using System;
using System.IO;
using JalroTo.GameEvents;
using Newtonsoft.Json;
using JalroTo.Logging;

namespace JalroTo.Transport
{
	public class TcpProtocol : IDisposable
	{
		public const byte Version = 10;
		private readonly Stream stream;
		private readonly System.Text.Encoding encoding;
		private readonly byte[] inBuffer;
		private readonly JsonSerializer serializer;
		private bool disposed;
		private int version;
		private readonly ILogger logger = LogManager.GetLogger("TcpProtocol");

		public TcpProtocol(Stream stream, int inBufferSize, int version)
		{
			this.stream = stream;
			this.version = version;
			this.inBuffer = new byte[inBufferSize];
			this.encoding = new System.Text.UTF8Encoding();
			this.serializer = new JsonSerializer();
			this.serializer.DefaultValueHandling = DefaultValueHandling.Ignore;
			this.serializer.NullValueHandling = NullValueHandling.Ignore;
		}

		public Int32 UdpTransportVersion
		{
			get {
				if (version <= 9) {
					return 0;
				} else if (version <= 10) {
					return 1;
				}
				return 0;
			}
		}

		public string ReadUnknownPacket()
		{
			return ReadString();
		}

		private string ReadString()
		{
			int length = Read7BitEncodedInt();
			if (length < 0)
			{
				throw new FormatException("Bad string length");
			}
			if (length < this.inBuffer.Length)
			{
				int index = 0;
				while (index != length)
				{
					var bytesRead = this.stream.Read(this.inBuffer, index, length - index);
					if (bytesRead == 0)
					{
						throw new EndOfStreamException();
					}
					index += bytesRead;
				}

				return encoding.GetString(this.inBuffer, 0, length);
			}

			// Grow the buffer only as data actually arrives.
			var chunk = this.inBuffer.Length != 0 ? this.inBuffer : new byte[1];
			using (var received = new MemoryStream())
			{
				int remaining = length;
				while (remaining != 0)
				{
					var bytesRead = this.stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));
					if (bytesRead == 0)
					{
						throw new EndOfStreamException();
					}
					received.Write(chunk, 0, bytesRead);
					remaining -= bytesRead;
				}

				return encoding.GetString(received.GetBuffer(), 0, length);
			}
		}

		// From BinaryReader.Read7BitEncodedInt
		protected internal int Read7BitEncodedInt()
		{
			int result = 0;
			int shift = 0;
			while (shift != 5 * 7)
			{
				int code = this.stream.ReadByte();
				if (code == -1)
				{
					throw new EndOfStreamException();
				}
				result = result | ((code & 127) << shift);
				shift += 7;
				if ((code & 128) == 0)
				{
					return result;
				}
			}
			throw new FormatException("Bad7bitInt32");
		}

		public T ReadFromStream<T>()
		{
			string stringResult = ReadString();
			try
			{
				using (var stringReader = new StringReader(stringResult))
				using (var jsonReader = new JsonTextReader(stringReader))
				{
					return serializer.Deserialize<T>(jsonReader);
				}
			}
			catch (JsonException exception)
			{
				this.logger.ErrorException(String.Format("Error readin from stream. Received: {0}", stringResult), exception);
				throw;
			}
		}

		public void WriteToStream<T>(T data)
		{
			string stringData;
			using (var stringWriter = new StringWriter())
			using (var jsonWriter = new JsonTextWriter(stringWriter))
			{
				this.serializer.Serialize(jsonWriter, data);
				stringData = stringWriter.ToString();
			}
			WriteString(stringData);
		}

		public void WriteToStream<T>(GameEventType gameEvent, T data)
			where T : GameEventData
		{
			this.stream.WriteByte((byte)gameEvent);
			WriteToStream<T>(data);
		}

		private void WriteString(string json)
		{
			var jsonBytes = encoding.GetBytes(json);
			Write7BitEncodedInt(jsonBytes.Length);
			this.stream.Write(jsonBytes, 0, jsonBytes.Length);
		}

		// From BinaryWriter.Write7BitEncodedInt
		protected void Write7BitEncodedInt(int value)
		{
			uint result = (uint)value;
			while (result >= 128) //if there are bits except last seven
			{
				this.stream.WriteByte((byte)(result | 128u));
				result = result >> 7;
			}
			this.stream.WriteByte((byte)result);
		}

		public void WriteRequestTypeToStream(TcpRequest requestType)
		{
			this.stream.WriteByte((byte)requestType);
		}

		public TcpRequest ReadRequestTypeFromStream()
		{
			int result = this.stream.ReadByte();
			if (result == -1)
			{
				throw new EndOfStreamException();
			}
			return (TcpRequest)(byte)result;
		}

		public GameEventType ReadGameEventFromStream()
		{
			int result = this.stream.ReadByte();
			if (result == -1)
			{
				throw new EndOfStreamException();
			}
			return (GameEventType)(byte)result;
		}

		public void Dispose()
		{
			Dispose(true);
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method
		// does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide destructors in types derived from this class.
		~TcpProtocol()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the
		// runtime from inside the finalizer and you should not reference
		// other objects. Only unmanaged resources can be disposed.
		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (this.disposed == false)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if (disposing)
				{
					stream.Close();
				}

				// Note disposing has been done.
				this.disposed = true;
			}
		}
	}

	public class DenyInvitationRequest
	{
		public String Reason;
		public Int32 InvitedToRace;
	}

	public class AnonimousBeginRequest
	{
		public ClientInfo ClientInfo;
	}

	public class BeginWithTokenRequest : AnonimousBeginRequest
	{
		public String Token;
	}
}

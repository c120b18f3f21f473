/*
 * Plain data classes for client and server messages. They hold request and response bodies, plus
 * the datagram classes that UdpProtocol packs into byte arrays and reads back from them.
 */
using System;
using JalroTo.Dto;

namespace JalroTo.Transport
{
	public class BeginResponse
	{
		public Int32 SessionId;
		public String Name;
		public Boolean IsAuthentificated;
		public Boolean IsEmailConfirmed;
		public String ServerMessage;
		public Boolean IsLocal;

		/// <summary>
		/// The text includes every field except IsLocal.
		/// </summary>
		public override string ToString()
		{
			return string.Format("SessionId: {0}; Name: {1}; IsAuthentificated: {2}; ServerMessage: {3}; IsEmailConfirmed: {4}",
				SessionId,
				Name,
				IsAuthentificated,
				ServerMessage,
				IsEmailConfirmed
				);
		}
	}

	public class DenyInvitationResponse
	{

	}

	public class StartListenRequest
	{
		public Int32 RaceId;
	}

	public class RegisterResponse
	{
		public UserProfileError Error;
	}

	public class ChangePasswordResponse
	{
		public Boolean IsSuccess;
	}

	public class PingDatagram
	{
		public Int32 SessionId;
	}

	public class LocalSearchDatagram
	{
		/// <summary>
		/// Five fixed bytes that UdpProtocol writes after the header and compares byte by byte on
		/// receipt. Any mismatch rejects the datagram.
		/// </summary>
		public Byte[] MagicBytes = new Byte[] { 1, 2, 3, 4, 5 };
		/// <summary>
		/// Byte count of MagicBytes. UdpProtocol accepts only datagrams of exactly 9 header bytes
		/// plus these 5, so 14 bytes in all.
		/// </summary>
		public static readonly Int32 Length = 1 * 5;
	}

	public class ChangePasswordRequest
	{
		public Byte[] OldPasswordHash;
		public Byte[] NewPasswordHash;
	}

	public class UdpEndPoint
	{
		public String Address;
		public Int32 Port;

		public override String ToString()
		{
			return String.Format("{0}:{1}", Address, Port);
		}
	}

	public class SignInWithThirdPartyRequest
	{
		public String ThirdPartyServerType;
		public String Token;
	}

	public class CheckResourcesResponse
	{
		public DownloadableResource[] Resources;
	}

	public class UpdateProfileResponse
	{
		public UserProfileError Error;
	}

	public class WorldDatagram
	{
		public Int32 GameEventsCount;
		/// <summary>
		/// UdpProtocol writes this as an 8-byte double on its own under UDP version 0. Under
		/// version 1 it writes it as a single, followed by ServerTime.
		/// </summary>
		public Single GameTime;
		public Single ServerTime;
		/// <summary>
		/// UdpProtocol prefixes these with a UInt16 count.
		/// </summary>
		public VesselInfo[] Vessels;
	}

	public class RegisterRequest
	{
		public String Email;
		public Byte[] PasswordHash;
		public String BoatName;
		public Boolean IsSubscribed;
		public String Nationality;
	}

	public class ContinueResponse
	{
		public Boolean RequiresReconnect;
		public Boolean RemainsListening;
	}

	public class LocalSearchAnswerDatagram
	{
		public override String ToString()
		{
			return this.Address.ToString();
		}
		/// <summary>
		/// Payload size is 4 IPv4 address bytes plus a 2-byte port. UdpProtocol parses only answers
		/// of exactly 9 + 6 = 15 bytes.
		/// </summary>
		public static readonly Int32 Length = 1 * 4 + 2;
		public System.Net.IPEndPoint Address;
	}

	public class TransportChatInfo
	{
		public DateTime Time;
		public String Name;
		public String Text;
	}

	public class ControlsDatagram
	{
		public Int32 SessionId;
		public VesselControlState ControlState;

		/// <summary>
		/// ControlState is created up front so that a fresh instance can go through
		/// UdpProtocol.GetBytes without a null control state.
		/// </summary>
		public ControlsDatagram()
		{
			this.ControlState = new VesselControlState();
		}
	}

	public class StartListenResponse
	{
		public Boolean IsSuccess;
		public Boolean IsReadOnly;
		public String UdpAddress;
		public MarkInfo[] Marks;
		public Int32[] MarksIterations;

		// Parameters for local wind generation
		public Double WindStartTime;
		public Int32 WindSeed1;
		public Int32 WindSeed2;

		public Settings Settings;
	}

	public class SignInRequest
	{
		public String Login;
		public Byte[] Password;
	}

	public class SignInLocalyRequest
	{
		public String Nick;
	}
}

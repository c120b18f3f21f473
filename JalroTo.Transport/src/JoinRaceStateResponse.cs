/*
 * Race-join reply carrying waiting status, a rejection flag and reason, and race state.
 */
using System;
using JalroTo.Dto;

namespace JalroTo.Transport
{
	public class JoinRaceStateResponse
	{
		public String WaitingMessage;

		public Int32 WaitingPlayersCount;

		public Boolean IsRejected;

		public String RejectReason;
		
		public RaceStateDto State;
	}
}

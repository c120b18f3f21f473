/*
 * Byte-sized codes naming each TCP request. TcpProtocol sends one as a single byte ahead of the
 * request body.
 */
using System;
using JalroTo.Dto;

namespace JalroTo.Transport
{
	public enum TcpRequest : Byte
	{
		None,
		Begin,
		BeginWithToken,
		Continue,
		End,
		JoinRace,
		LeaveRace,
		StartListen,
		StopListen,
		DenyRaceInvitation,	//Received only
		GetLaunchRaceSettings,
		Register,
		SignIn,
		SignInWithThirdParty,
		SignOut,
		DownloadSettings,
		UploadSettings,
		SignInLocaly,
		InLobby,
		CheckResources,
		JoinRace9,
		LaunchRace,
		UpdateProfile,
		GetProfile,
		ChangePassword,
		Unknown
	}
}

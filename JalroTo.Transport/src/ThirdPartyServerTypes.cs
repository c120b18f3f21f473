/*
 * Known string values for SignInWithThirdPartyRequest's ThirdPartyServerType field.
 */
using System;

namespace JalroTo.Transport
{
	public static class ThirdPartyServerTypes
	{
		public const String Facebook = "Facebook";
	}
}

/*
 * Request body listing resource names for the server to check.
 */
using System;

namespace JalroTo.Transport
{
	public class CheckResourcesRequest
	{
		public String[] Names;
	}
}

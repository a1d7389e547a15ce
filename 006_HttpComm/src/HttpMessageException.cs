/*
 * Carries a response message with the given status and reason and no Verb, which Connection sends
 * back to the peer.
 */
using System;

namespace HttpComm
{
	public class HttpMessageException : Exception
	{
		public HttpMessage Error;

		public HttpMessageException(string status, string reason)
		{
			this.Error = new HttpMessage();
			this.Error.Status = status;
			this.Error.Reason = reason;
			this.Error.Version = "HTTP/1.1";
		}
	}
}

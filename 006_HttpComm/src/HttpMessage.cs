/*
 * Models one HTTP-style request or response and moves it across a NetworkStream. Send writes the
 * start line, headers and body as UTF-8; Receive parses the same shape back, throwing
 * HttpMessageException with status 400 on malformed input. A message counts as a response only
 * when Verb is empty, and the correlation id and content length live in Headers, so they travel on
 * the wire.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Collections;

namespace HttpComm
{
	public class HttpMessage
	{
		public string Verb;
		public string RequestUri;
		public string Version;
		public string Status;
		public string Reason;
		public Hashtable Headers = new Hashtable();
		private byte[] body = new Byte[0];

		public HttpMessage()
		{
			this.CorrelationID = string.Empty;
		}

		public void Send(NetworkStream stream)
		{
			StringBuilder builder = new StringBuilder();
			if(this.IsResponse)
			{
				builder.Append(this.Version);
				builder.Append(' ');
				builder.Append(this.Status);
				builder.Append(' ');
				builder.Append(this.Reason);
			}
			else
			{
				builder.Append(this.Verb);
				builder.Append(' ');
				builder.Append(this.RequestUri);
				builder.Append(' ');
				builder.Append(this.Version);
				if(this.CorrelationID == string.Empty)
				{
					this.CorrelationID = Guid.NewGuid().ToString();
				}
			}

			builder.Append("\r\n");

			// An empty body writes no Content-Length, so the receiver's getter yields 0.
			if(this.body.Length > 0)
			{
				this.ContentLength = this.body.Length;
			}

			foreach(DictionaryEntry entry in this.Headers)
			{
				builder.Append(entry.Key as string);
				builder.Append(": ");
				builder.Append(entry.Value as string);
				builder.Append("\r\n");
			}

			builder.Append("\r\n");

			byte[] headers = Encoding.UTF8.GetBytes(builder.ToString());

			// send headers
			stream.Write(headers, 0, headers.Length);

			// send body
			stream.Write(this.body, 0, this.body.Length);
			
			// flush stream
			stream.Flush();
		}

		private void ThrowBadRequest()
		{
			throw new HttpMessageException("400", "Bad request");
		}

		public void Receive(NetworkStream stream)
		{
			// Header bytes are copied one at a time up to the blank line so that no body bytes are
			// consumed; the StreamReader below then parses only this copy.
			MemoryStream memory = new MemoryStream();

			bool found = false;
			int current;
			do
			{
				current = stream.ReadByte();
				// A CR as the first byte of a line marks the blank line ending the headers; it and
				// the following byte are kept and reading stops.
				if(current == 13)
				{
					memory.WriteByte((byte)current);
					current = stream.ReadByte();
					memory.WriteByte((byte)current);
					found = true;
					break;
				}

				while(current != 13 && current != -1)
				{
					memory.WriteByte((byte)current);
					current = stream.ReadByte();
				}
				
				memory.WriteByte((byte)current);
				current = stream.ReadByte();
				memory.WriteByte((byte)current);
			}while(current != -1);

			// Reaching end of stream before a blank line is a bad request.
			if(!found)
			{
				this.ThrowBadRequest();
			}

			memory.Position = 0;
			StreamReader reader = new StreamReader(memory, Encoding.UTF8);
			string str = reader.ReadLine();
			int pos = str.IndexOf(' ');
			if(pos == -1)
			{
				this.ThrowBadRequest();
			}
			string start = str.Substring(0, pos);
			// A first token starting with HTTP, in any case, marks a status line: "HTTP/1.1 200
			// OK" gives Version "HTTP/1.1", Status "200" and Reason "OK", and the reason keeps any
			// further spaces.
			if(start.ToUpper().StartsWith("HTTP"))
			{
				this.Version = start;
				str = str.Substring(pos + 1);
				pos = str.IndexOf(' ');
				if(pos == -1)
				{
					this.ThrowBadRequest();
				}
				this.Status = str.Substring(0, pos);
				this.Reason = str.Substring(pos + 1);
			}
			else
			{
				// "GET /a HTTP/1.1" gives Verb "GET", RequestUri "/a" and Version "HTTP/1.1".
				this.Verb = start;
				str = str.Substring(pos + 1);
				pos = str.IndexOf(' ');
				if(pos == -1)
				{
					this.ThrowBadRequest();
				}
				this.RequestUri = str.Substring(0, pos);
				this.Version = str.Substring(pos + 1);
			}

			// read each header and place it on this.headers
			str = reader.ReadLine();
			while(str != null && str != string.Empty)
			{
				// Splitting at the first colon only keeps colons in values: "Host: a:80" gives key
				// "Host", value "a:80"; a repeated name overwrites the earlier one.
				string[] parts = str.Split(new char[] { ':' }, 2);
				if(parts.Length < 2)
				{
					this.ThrowBadRequest();
				}
				string key = parts[0].Trim();
				this.Headers[key] = parts[1].Trim();

				str = reader.ReadLine();
			}

			int size = 0;
			try
			{
				size = this.ContentLength;
			}
			catch(FormatException)
			{
				this.ThrowBadRequest();
			}
			catch(OverflowException)
			{
				this.ThrowBadRequest();
			}

			if(size < 0)
			{
				this.ThrowBadRequest();
			}
			
			if(size == 0)
			{
				return;
			}

			MemoryStream data = new MemoryStream();
			byte[] buffer = new byte[1024];
			int offset = 0;

			do
			{
				// Reads at most the bytes still missing, in chunks of up to 1024: a length of 2500
				// arrives as 1024, 1024 and 452 when each read fills.
				int length = stream.Read(buffer, 0, Math.Min(buffer.Length, size - offset));
				if(length <= 0)
				{
					this.ThrowBadRequest();
				}
				data.Write(buffer, 0, length);
				offset += length;
			}while(offset < size);

			this.body = data.ToArray();
		}

		public bool IsResponse
		{
			get	
			{
				return this.Verb == null || this.Verb == string.Empty;
			}
		}

		public string CorrelationID
		{
			set
			{
				this.Headers["Correlation-Id"] = value;
			}
			get
			{
				return this.Headers["Correlation-Id"] as string;
			}
		}

		public int ContentLength
		{
			set
			{
				this.Headers["Content-Length"] = value.ToString();
			}
			get
			{
				string szSize = this.Headers["Content-Length"] as string;
				if(szSize == null)
				{
					return 0;
				}
				// Non-numeric or out-of-range text throws here, which Receive turns into a 400.
				return int.Parse(szSize);
			}
		}

		public byte[] Body
		{
			set
			{
				this.body = value;
				if(this.body.Length > 0)
				{
					this.ContentLength = this.body.Length;
				}
			}
			get
			{
				return this.body;
			}
		}
	}
}

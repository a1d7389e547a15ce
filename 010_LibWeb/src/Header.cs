using System;
using System.Text;
using System.Net;
using LibCommon;

namespace LibWeb
{
	/// <summary>
	/// Header class is for Navigate method of WebPlayer class.
	/// This can hold custom http headers.
	/// </summary>
	public sealed class Header
	{
		/// <summary>
		/// Headers are kept in insertion order; ToString emits them in that order, one "name:
		/// value" line each.
		/// </summary>
		WebHeaderCollection	m_header = new WebHeaderCollection();
		StringBuilder	m_container = new StringBuilder();

		public Header()
		{
		}

		/// <summary>
		/// Add a header to the Header object.
		/// </summary>
		/// <param name="header">Header String such as Content Length.</param>
		/// <param name="value">Value String for the header.</param>
		public void Add(string header, string value)
		{
			m_header.Add(header, value);
		}

		/// <summary>
		/// Add a cookie to the Header object.
		/// </summary>
		/// <param name="name">Name String of the cookie.</param>
		/// <param name="value">Value String for the cookie.</param>
		public void AddCookie(string name, string value)
		{
			try
			{
				// The first cookie has no separator; later ones are joined with "; ", e.g. "a=1;
				// b=2".
				if (m_container.Length == 0)
				{
					m_container.AppendFormat("{0}={1}", name, value);
				}
				else
				{
					m_container.AppendFormat("; {0}={1}", name, value);
				}

				// Set replaces the whole Cookie header with the accumulated string, so only one
				// Cookie line is ever emitted.
				m_header.Remove("Cookie");
				m_header.Set("Cookie", m_container.ToString());
			}
			catch(Exception e)
			{
				// Failures are only written to debug output; the cookie text already appended
				// stays in the builder.
				System.Diagnostics.Debug.WriteLine(e.Message);
			}
		}

		/// <summary>This returns strings which include CRLF as HTTP protocol.</summary>
		/// <returns>A String represents Header object.</returns>
		public override string ToString()
		{
			StringBuilder strHeader = new StringBuilder();
			for (int i=0; i<m_header.Count; ++i)
			{
				// Each line ends with CRLF, which is the form Navigate2 expects for its header
				// argument.
				strHeader.AppendFormat("{0}: {1}\r\n", m_header.GetKey(i), m_header.Get(i));
			}
			return strHeader.ToString();
		}
	}
}

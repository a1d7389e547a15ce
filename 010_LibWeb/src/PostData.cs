using System;
using System.Text;
using System.Web;

namespace LibWeb
{
	/// <summary>PostData class is for Navigate method in WebPlayer class.
	/// This can hold the postdata.</summary>
	public sealed class PostData
	{
		/// <summary>
		/// Holds the body in application/x-www-form-urlencoded form, pairs joined by '&amp;'.
		/// </summary>
		StringBuilder	m_postdata = new StringBuilder();

		public PostData()
		{
		}

		/// <summary>
		/// Add a string as form-urlencoded to the Postdata object.
		/// </summary>
		/// <param name="name">Name String of form.</param>
		/// <param name="value">Value String of form.</param>
		public void Add(string name, string value)
		{
			if (m_postdata.Length == 0)
			{
				// Both name and value are URL-encoded, so "a b"/"x&y" becomes "a+b=x%26y".
				m_postdata.AppendFormat("{0}={1}", HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(value));
			}
			else
			{
				m_postdata.AppendFormat("&{0}={1}", HttpUtility.UrlEncode(name), HttpUtility.UrlEncode(value));
			}
		}

		/// <summary>
		/// Add a string dosen't have a name as form-urlencoded to the Postdata object.
		/// </summary>
		/// <param name="str">String.</param>
		public void Add(string str)
		{
			if (m_postdata.Length == 0)
			{
                // A nameless entry is encoded and appended without '=', for bodies that are a
                // single encoded string.
                m_postdata.Append(HttpUtility.UrlEncode(str));
			}
			else
			{
				m_postdata.AppendFormat("&{0}", HttpUtility.UrlEncode(str));
			}
		}

		public void Clear()
		{
			// Replaces the builder, so the next Add starts without a leading '&'.
			m_postdata = new StringBuilder();
		}

		/// <summary>
		/// Returns the posdata of HTTP protocol form which is form-urlencoded.
		/// </summary>
		/// <returns>A string represents form-urlencoded for HTTP protocol.</returns>
		public override string ToString()
		{
			return m_postdata.ToString();
		}
	}
}

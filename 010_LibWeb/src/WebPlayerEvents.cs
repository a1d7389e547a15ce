using SHDocVw;
using LibCommon;

namespace LibWeb
{
	/// <summary>
	/// The error codes WebPlayer sets and the browser events it listens to.
	/// </summary>
	public sealed partial class WebPlayer
	{
		public enum Err
		{
			Succeed = ErrorResult.ERR_SUCCESS,
			Fail = ErrorResult.ERR_ERROR,
			Timeout = ErrorResult.ERR_TIMEOUT
		}

		private void SetAllEvents()
		{
			m_IExplorer.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(OnDocumentComplete);
		}
	}
}

/*
 * Passes each result line to subscribers of a static event. With no subscriber the line is
 * discarded.
 */
namespace LibCommon
{
    /// <summary>
    /// Summary description for SendResultOutput.
    /// </summary>
    public sealed class SendResultOutput
    {
        static System.Diagnostics.TraceSwitch mySwitch = new System.Diagnostics.TraceSwitch("AppSwitch", "LibCommon");
        public delegate void SendXmlDelegate(string xmlText);
        static public event SendXmlDelegate m_sendXml = null;

        public SendResultOutput()
        {
        }

        static public void Send(string resLine)
        {
            // The handler runs synchronously on the calling thread.
            if (m_sendXml != null)
                m_sendXml(resLine);
        }
    }
}

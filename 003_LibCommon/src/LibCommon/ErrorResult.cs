/*
 * Carries a single integer status code that starts at ERR_SUCCESS. Failed and Succeeded only
 * compare that code against zero.
 */
namespace LibCommon
{
    /// <summary>
    /// Summary description for ErrorResult.
    /// </summary>
    public class ErrorResult
    {
        public const int ERR_SUCCESS = 0;
        public const int ERR_ERROR = 1;
        public const int ERR_TIMEOUT = 2;

        // Member variables
        private int m_error = ERR_SUCCESS;

        public ErrorResult()
        {
        }

        public bool Failed()
        {
            // Any nonzero code counts as failure, including ERR_TIMEOUT and values with no
            // constant defined.
            return (m_error != ERR_SUCCESS);
        }

        public bool Succeeded()
        {
            return (m_error == ERR_SUCCESS);
        }

        public int Error
        {
            get
            {
                return m_error;
            }

            set
            {
                m_error = value;
            }
        }
    }
}

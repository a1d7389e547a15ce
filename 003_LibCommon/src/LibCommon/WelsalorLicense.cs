/*
 * Reports the state of a license object held in a protected static field, which only this class or
 * a derived type can assign. Without a license, IsDemo returns true and GetUser returns 0. GetInfo
 * builds readable text from the license and records a demo end date that GetEndTime returns
 * afterwards.
 */
using System;
using System.Windows.Forms;

namespace LibCommon
{
    /// <summary>
    /// Summary description for License.
    /// </summary>
    public class WelsalorLicense
    {
        protected static OpenLicense.OpenLicenseFile license = null;

        public WelsalorLicense()
        {
        }

        public static bool IsDemo()
        {
            if (license == null)
                return true;
            // A license with any constraint at all still counts as demo; only an unconstrained
            // license counts as full.
            if (license.Constraints.Count != 0)
                return true;
            return false;
        }

        static DateTime m_endTime = DateTime.MinValue;

        public static int GetUser()
        {
            if (license != null)
            {
                // The product description must hold a plain integer, or Convert.ToInt32 throws.
                return Convert.ToInt32(license.Product.Description);
            }
            return 0;
        }

        public static DateTime GetEndTime()
        {
            // Returns DateTime.MinValue until GetInfo has processed a demo constraint.
            return m_endTime;
        }

        public string GetInfo()
        {
            string s = string.Empty;
            if (license != null)
            {
                s = "License for simulating " + license.Product.Description + " virtual users\n";

                foreach (OpenLicense.IConstraint o in license.Constraints)
                {

                    OpenLicense.AbstractConstraint ac = (OpenLicense.AbstractConstraint)o;
                    if (ac is OpenLicense.UsageConstraint)
                    {
                        OpenLicense.UsageConstraint uc = ac as OpenLicense.UsageConstraint;
                        // With MaxDays 30 and CurrentDays 12, this appends "18 days left".
                        s += (uc.MaxDays - uc.CurrentDays).ToString() + " days left\n";
                    }
                    else if (ac is OpenLicense.DemoConstraint)
                    {
                        OpenLicense.DemoConstraint dc = ac as OpenLicense.DemoConstraint;
                        TimeSpan db = dc.EndDate - DateTime.Now; 
                        // Counts whole days until the end date, truncated toward zero, so the
                        // value goes negative once the date has passed.
                        s += db.Days + " days left\n";
                        // This instance method writes a static field, so the value is shared by
                        // all instances.
                        m_endTime = dc.EndDate;
                    }
                }
            }
            return s;
        }
    }
}

// Stand-in for the OpenLicense library (not served by any registry): only the members that
// LibCommon.WelsalorLicense reads. It holds no loader, no key and no validation; a licence file
// can't be made or read with it.
using System;
using System.Collections;

namespace OpenLicense
{
    public interface IConstraint
    {
    }

    public abstract class AbstractConstraint : IConstraint
    {
    }

    public class UsageConstraint : AbstractConstraint
    {
        public int MaxDays;
        public int CurrentDays;
    }

    public class DemoConstraint : AbstractConstraint
    {
        public DateTime EndDate;
    }

    public class Product
    {
        public string Description = string.Empty;
    }

    public class OpenLicenseFile
    {
        public ArrayList Constraints = new ArrayList();
        public Product Product = new Product();
    }
}

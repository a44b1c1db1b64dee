using System;
using Talnelio.Common.License;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// 028's own licence classes (the desktop licence and the licensing service's file licence) on a
    /// machine with no licence installed: nothing falls back to a trial or default licence.
    /// </summary>
    public class LicenseClassesTests
    {
        [Fact]
        public void WithNoLicenceTheLicenceClassesRefuse()
        {
            // The desktop licence: no licence file, and no built-in key to start a trial from.
            Assert.ThrowsAny<Exception>(() => LicenseManager.Initialize());
            Assert.Throws<InvalidOperationException>(() => LicenseManager.GetKey());
            Assert.Throws<InvalidOperationException>(() => LicenseHelper.LicensingDecreaseOperation());
            // The licence update screen reads the licence as it opens, so it doesn't open either.
            Assert.ThrowsAny<Exception>(() => new LicenseUpdateForm());

            // The licensing service's licence manager: no licence file, no key.
            Assert.False(LicenseServiceLicenseManager.Initialize());
            Assert.Throws<InvalidOperationException>(() => LicenseServiceLicenseManager.GetKey());
            Assert.Null(LicenseServiceLicenseManager.GetExpiredKey());
        }
    }
}

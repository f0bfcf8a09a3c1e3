using System;
using System.Linq;
using SYRATO.Jps2Access.Contracts.OperationContracts;
using Xunit;

namespace Tests
{
    [Collection("Service")]
    public class JobTests
    {
        private const string DemoPassword = "<DEMO_USER_PASSWORD>";
        private const string PartnerPassword = "<PARTNER_USER_PASSWORD>";
        private readonly ServiceFixture _service;

        public JobTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void DemoUserGetsTheDemoLists()
        {
            var client = _service.Client("DemoUser", DemoPassword);
            Assert.Equal(new[] { "Demo AG", "Demo GmbH", "Demo GbR" }, client.GetCompanies().Select(c => c.Description));
            Assert.Equal(9, client.GetJobgroups().Length);
        }
    }
}

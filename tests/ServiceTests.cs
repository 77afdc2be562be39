/*
 * Checks that the running service echoes its input through Teste, and that CheckPassword returns
 * an empty string for a good login but an exp_-prefixed SQL Server error for a wrong one.
 */
using System;
using Xunit;

namespace Tests
{
    // The service as mono-service starts it, answering over SOAP.
    [Collection("service")]
    public class ServiceTests
    {
        private readonly ServiceFixture f;
        public ServiceTests(ServiceFixture f) { this.f = f; }

        [Fact]
        public void Started_service_answers_Teste()
        {
            Assert.Equal("hello", f.Client.Teste("hello"));
        }

        [Fact]
        public void CheckPassword_logs_in_to_the_SQL_Server_and_refuses_a_wrong_password()
        {
            Assert.Equal("", f.Client.CheckPassword(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, ServiceFixture.Password));
            string r = f.Client.CheckPassword(f.SqlServer, ServiceFixture.Db, ServiceFixture.Login, "wrong");
            // Failures come back as text starting with exp_ rather than as SOAP faults.
            Assert.StartsWith("exp_", r);
            Assert.Contains("Login failed", r);
        }
    }
}

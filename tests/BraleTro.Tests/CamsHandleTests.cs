/*
 * Tests how CamsHandle.Handle answers JSON requests. Each reply is a result followed by "&" and a
 * callback. A request that cannot be read gets "Invalid data". While the licence gate is shut, ids
 * 4 and 3 are answered and the other ids tried here are refused with a message naming the domain.
 * The gate lives in static fields of CamsHandle and persists between tests, so each test sets
 * those fields before it calls.
 */
using Xunit;
using static BraleTro.Tests.Helpers;

namespace BraleTro.Tests
{
    public class CamsHandleTests
    {
        private const string Refusal = "{\"code\":-1,\"desc\":\"You need to check license for domain : https://page.example\"}&cb";

        [Fact]
        public void RequestThatDoesNotParseIsInvalidData()
        {
            // Text that is not JSON is answered with the literal callback name "CALLBACK", because
            // no callback could be read from the request.
            Assert.Equal("{\"code\":-1,\"desc\":\"Invalid data\"}&CALLBACK", CamsHandle.Handle("not json"));
            // A missing key fails after parsing, before the callback is read.
            Assert.Equal("{\"code\":-1,\"desc\":\"Invalid data\"}&CALLBACK", CamsHandle.Handle("{\"FUNC_ID\":4}"));
        }

        [Fact]
        public void WithoutLicenceOnlyStatusAndLicenceCallsPass()
        {
            // Shuts the gate and sets the domain that the refusal text quotes.
            CamsHandle.IsLicenseChecked = false;
            CamsHandle.domain = "https://page.example";
            // Id 4 answers a version string and id 3 answers "true" while the gate is still shut.
            Assert.Equal("3.0.8.22&cb", Call(4));
            Assert.Equal("true&cb", Call(3));
            Assert.Equal(Refusal, Call(0, "AA==", "01"));
            Assert.Equal(Refusal, Call(5, "libsofthsm2.so"));
        }

        [Fact]
        public void RefusedLicenceKeyKeepsTheGateShut()
        {
            CamsHandle.IsLicenseChecked = false;
            CamsHandle.domain = "https://page.example";
            // Id 2 with a key that is not accepted answers code -1, and its desc names the domain.
            var result = Result(Call(2, "some-key"));
            Assert.Equal(-1, (int)result["code"]);
            Assert.Contains("https://page.example", (string)result["desc"]);
            // The same id with no key fails its argument check, with a lower-case "invalid data"
            // unlike the reply to an unreadable request.
            Assert.Equal("{\"code\":-1,\"desc\":\"invalid data\"}&cb", Call(2));
            Assert.Equal(Refusal, Call(15, "AA==", "01"));
            // A refused key does not add the domain to DomainLicensChecked.
            Assert.DoesNotContain("https://page.example", CamsHandle.DomainLicensChecked);
        }

        [Fact]
        public void IdsWithoutCaseAnswerEmpty()
        {
            OpenGate();
            // With the gate open, ids that no branch handles, such as 1 and 99, get an empty
            // result before the callback.
            Assert.Equal("&cb", Call(1));
            Assert.Equal("&cb", Call(99));
        }

        [Fact]
        public void TokenCallsCheckTheirParametersFirst()
        {
            OpenGate();
            // An empty required argument gives code 0 and "Param not found!" before any token is
            // touched: the first argument for id 6, the fourth for id 14.
            Assert.Equal("{\"code\":0,\"desc\":\"Param not found!\"}&cb", Call(6, "", "serial"));
            Assert.Equal("{\"code\":0,\"desc\":\"Param not found!\"}&cb", Call(14, "libsofthsm2.so", "serial", "", "1"));
            // For id 13, an equal old and new PIN is refused with code 0 and a Vietnamese message
            // saying the new password may not match the old one.
            var samePin = Result(Call(13, "libsofthsm2.so", "serial", "1234", "1234", "1"));
            Assert.Equal(0, (int)samePin["code"]);
            Assert.StartsWith("Mật khẩu mới không được giống mật khẩu cũ!", (string)samePin["desc"]);
        }
    }
}

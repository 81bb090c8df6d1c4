/*
 * Checks that TracingService's startup parameters and one user action end up in the JSON that
 * GA4Core serializes. It also checks that GA4Core's deserializer maps IP lookup answers and
 * returns null for text that is not JSON.
 */
using Newtonsoft.Json.Linq;
using TraceModule;
using TraceModule.Enum;
using Xunit;

namespace Tests
{
    public class TraceModuleTests
    {
        [Fact]
        public void SubmittedActionBecomesOneGA4EventWithTheStartupParameters()
        {
            // Five of the seven arguments are asserted below: the third becomes "version", the
            // fourth "trace_version", the fifth "p_source", the sixth "language" and the seventh
            // "client_id".
            TracingService.Instance.SetParameters("key", "G-TEST", "2.1.0", "2.1.0.7", "Official", "de", "fs-win-install");

            var ga = TracingUserAction.Instance.CreateGA(EventCategory.Installer, EventAction.download_http, "http://host/a.7z", null);
            var json = JObject.Parse(GA4Core.SerializeObject(ga));

            Assert.Equal("fs-win-install", (string)json["client_id"]);
            var evt = Assert.Single((JArray)json["events"]);
            Assert.Equal("Installer", (string)evt["name"]);
            var p = evt["params"];
            Assert.Equal("download_http", (string)p["event_action"]);
            Assert.Equal("http://host/a.7z", (string)p["event_label"]);
            Assert.Equal("Official", (string)p["p_source"]);
            Assert.Equal("2.1.0.7", (string)p["trace_version"]);
            Assert.Equal("2.1.0", (string)p["version"]);
            Assert.Equal("de", (string)p["language"]);
            // JObject's indexer returns null only for a missing property, so a null value is left
            // out of params rather than written as a JSON null.
            Assert.Null(p["event_value"]);
            Assert.Equal("Official", GA4Service.Instance.PSource);
        }

        [Fact]
        public void CountryAnswerIsReadByItsFieldNameAndBadAnswersGiveNothing()
        {
            Assert.Equal("Germany", GA4Core.DeserializeObject<IPResult>("{\"ip\":\"1.2.3.4\",\"country_name\":\"Germany\"}").country);
            Assert.Equal("Invalid key", GA4Core.DeserializeObject<IPResult>("{\"message\":\"Invalid key\"}").message);
            Assert.Null(GA4Core.DeserializeObject<IPResult>("<html>"));
        }
    }
}

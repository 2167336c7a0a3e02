using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using Newtonsoft.Json;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Exceptions;
using Torritix.TechHub.Common.PluginInterfaces.Transmission;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

namespace Tests.TechHubCommon
{
    public class DataContractTests
    {
        private static T RoundTrip<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        [Fact]
        public void DataContracts_RoundTripThroughJson()
        {
            var proxy = new NetworkProxySettings("proxy.local", 8080, "LAB", "tech", new NetworkCredential("", "s3cret").SecurePassword);
            var client = new ClientInformation(new ClientAppId(Guid.NewGuid()), "OS Recovery Tool", "2.1");
            var status = new TransmissionStatus(new TransmissionId(Guid.NewGuid()), Transmitter.Astra, TransmissionState.FailedAndEnqueued, "retry", DateTimeOffset.UtcNow);

            Assert.Contains("\"Password\":\"s3cret\"", JsonConvert.SerializeObject(proxy));
            NetworkProxySettings proxyBack = RoundTrip(proxy);
            Assert.Equal(("proxy.local", 8080, "LAB", "tech"), (proxyBack.Host, proxyBack.Port, proxyBack.Domain, proxyBack.Username));
            Assert.Equal("s3cret", new NetworkCredential("", proxyBack.Password).Password);
            ClientInformation clientBack = RoundTrip(client);
            Assert.Equal((client.ClientAppId, "OS Recovery Tool", "2.1"), (clientBack.ClientAppId, clientBack.ApplicationName, clientBack.ApplicationVersion));
            TransmissionStatus statusBack = RoundTrip(status);
            Assert.Equal((status.Id, status.State, "retry", status.UpdatedTime), (statusBack.Id, statusBack.State, statusBack.Message, statusBack.UpdatedTime));
        }

        [Fact]
        public void SecureStringConverter_ReadsAnEmptyOrMissingPasswordAsNone()
        {
            Assert.Null(JsonConvert.DeserializeObject<NetworkProxySettings>("{\"Host\":\"h\",\"Port\":1,\"Password\":\"\"}").Password);
            Assert.Null(RoundTrip(new NetworkProxySettings("h", 1, null, null, null)).Password);
        }

        [Fact]
        public void TransmissionIdNotFoundException_KeepsItsIdThroughSerialization()
        {
            var id = new TransmissionId(Guid.NewGuid());
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, new TransmissionIdNotFoundException(id));
                stream.Position = 0;
                var back = (TransmissionIdNotFoundException)formatter.Deserialize(stream);

                Assert.Equal(id, back.TransmissionId);
                Assert.Equal($"Transmission Id: \"{id}\" not found.", back.Message);
            }
        }
    }
}

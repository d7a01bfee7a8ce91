// Stand-in for the vendor's firmware cloud SDK client (ZenvoVo.Dongle): real HTTP against the service
// whose base address is in the environment variable RELIANCE_FIRMWARE_SERVICE_URL. The service answers
// GET {base}/{productId}.json with {"Revision":"1.2.3","Link":"<url of the file>"}; the file is at Link
// (a relative Link resolves against the base). Any static file server can play the service.
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZenvoVo.Dongle
{
    public class CloudFirmwareInfo
    {
        public string Revision { get; set; }
        public string Link { get; set; }
    }

    public class PTIFirmwareSdkClient
    {
        private const string ServiceUrlVariable = "RELIANCE_FIRMWARE_SERVICE_URL";
        private const string ApiKeyHeader = "X-Api-Key";

        private static readonly HttpClient Http = new HttpClient();
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        private readonly string _mApiKey;

        public PTIFirmwareSdkClient(string apiKey)
        {
            _mApiKey = apiKey;
        }

        /// <summary>
        /// Fetches the latest firmware's revision and download link for a product.
        /// </summary>
        /// <exception cref="InvalidOperationException">No service address is set.</exception>
        /// <exception cref="InvalidDataException">The answer lacks a revision or a link.</exception>
        public async Task<CloudFirmwareInfo> GetFirmwareInfo(string productId)
        {
            var uri = new Uri(GetServiceBase(), Uri.EscapeDataString(productId) + ".json");
            var json = await Send(uri);
            var info = JsonSerializer.Deserialize<CloudFirmwareInfo>(json, JsonOptions);
            if (string.IsNullOrWhiteSpace(info?.Revision) || string.IsNullOrWhiteSpace(info.Link))
            {
                throw new InvalidDataException($"Firmware info for '{productId}' lacks a revision or a link");
            }
            return info;
        }

        /// <summary>
        /// Downloads the firmware file that <paramref name="info"/> links to.
        /// </summary>
        public async Task<byte[]> DownloadFirmware(CloudFirmwareInfo info)
        {
            ArgumentNullException.ThrowIfNull(info);
            return await Send(new Uri(GetServiceBase(), info.Link));
        }

        private async Task<byte[]> Send(Uri uri)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Add(ApiKeyHeader, _mApiKey);
            using var response = await Http.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Reads the service address at each call, so it can be set after the client is made.
        /// </summary>
        private static Uri GetServiceBase()
        {
            var value = Environment.GetEnvironmentVariable(ServiceUrlVariable);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException($"No firmware service address: set {ServiceUrlVariable}");
            }
            // A trailing slash makes relative paths resolve below the base rather than beside it.
            return new Uri(value.EndsWith("/") ? value : value + "/", UriKind.Absolute);
        }
    }
}

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using RenraRa.AllaBex.Common.AzureStorageTable;
using RenraRa.AllaBex.Common.Cache;
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.Common.Http;
using RenraRa.AllaBex.Common.Mutex;
using RenraRa.AllaBex.Common.Util;
using RenraRa.AllaBex.Common.Validators;
using Xunit;

namespace RenraRa.AllaBex.Tests
{
    // The storage tests run against azurite on its default ports (started by .ci/run).
    public class CommonTests
    {
        private const string Storage = "UseDevelopmentStorage=true";

        [Fact]
        public async Task MultiLevelCacheServesMemoryThenDistributedCache()
        {
            var provider = new ServiceCollection().AddDistributedMemoryCache().AddMultiLevelCache().BuildServiceProvider();
            var cache = provider.GetRequiredService<IMultiLevelCache>();

            await cache.SetStringAsync("branch", "memory", new MultiLevelCacheOptions { L1AbsoluteTimeout = DateTimeOffset.Now.AddMilliseconds(300) });
            await provider.GetRequiredService<IDistributedCache>().SetStringAsync("branch", "distributed");

            Assert.Equal("memory", await cache.GetStringAsync("branch"));
            await Task.Delay(400);
            Assert.Equal("distributed", await cache.GetStringAsync("branch"));
            Assert.Throws<Exception>(() => new ServiceCollection().AddMultiLevelCache());
        }

        [Fact]
        public async Task BackgroundServiceStorageRecordsRuns()
        {
            var services = new ServiceCollection();
            services.AddAzureStorage(o => o.BackgroundService = new StorageConfig { ConnectionString = Storage, LatestUpdateTable = "runs" + Guid.NewGuid().ToString("N") });
            var storage = services.BuildServiceProvider().GetRequiredService<IBackgroundServiceStorageManager>();
            var start = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

            await storage.UpsertLatestTableAsync(new BackgroundServiceStorage { RowKey = "sync", Start = start.AddDays(-1), End = start.AddDays(-1), Status = "Success" });
            await storage.UpsertLatestTableAsync(new BackgroundServiceStorage { RowKey = "sync", Start = start, End = start.AddMinutes(5), Status = "Success" });
            await storage.UpsertLatestTableAsync(new BackgroundServiceStorage { RowKey = "billing", Start = start, End = start.AddMinutes(1), Status = "Failed" });

            Assert.Equal(start, (await storage.GetLastSuccessRunAsync(new BackgroundServiceStorage { RowKey = "sync" })).ToUniversalTime());
            Assert.Equal(DateTime.MinValue, await storage.GetLastSuccessRunAsync(new BackgroundServiceStorage { RowKey = "billing" }));
            Assert.Equal("billing", Assert.Single(await storage.GetFailedAsync()).RowKey);
            await Assert.ThrowsAsync<ArgumentException>(() => storage.UpsertLatestTableAsync(new BackgroundServiceStorage { RowKey = "sync", Start = start }));
        }

        [Fact]
        public async Task BlobMutexLetsOneHolderInUntilRelease()
        {
            var container = "mutex" + Guid.NewGuid().ToString("N");
            await new BlobContainerClient(Storage, container).CreateAsync();
            var factory = new ServiceCollection()
                .AddBlobStorageDistributedMutex(o => { o.ConnectionString = Storage; o.ContainerName = container; })
                .BuildServiceProvider().GetRequiredService<IDistributedMutexFactory>();

            var first = await factory.CreateAndAcquireMutexAsync("update", TimeSpan.FromSeconds(15));
            var second = factory.Create("update");

            // the holder keeps its lease past the lease's duration
            await Task.Delay(TimeSpan.FromSeconds(17));
            Assert.False(await second.TryAcquireAsync(TimeSpan.FromSeconds(15), TimeSpan.Zero, new CancellationTokenSource(1000).Token));
            await first.ReleaseAsync();
            Assert.True(await second.TryAcquireAsync(TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(20), CancellationToken.None));
            await second.ReleaseAsync();
            Assert.True(await first.TryAcquireAsync(TimeSpan.FromSeconds(15), TimeSpan.Zero, CancellationToken.None));
            await first.ReleaseAsync();
        }

        [Theory]
        [InlineData(null, "10.1.2.3")]
        [InlineData("203.0.113.7", "203.0.113.7")]
        public void HttpRequestDetailsReadsClientIpAndCountry(string cloudflareIp, string expectedIp)
        {
            var provider = new ServiceCollection().AddHttpContextAccessor().AddHttpRequestDetails().BuildServiceProvider();
            var context = new DefaultHttpContext();
            context.Connection.RemoteIpAddress = IPAddress.Parse("10.1.2.3");
            context.Request.Headers["CF-Connecting-IP"] = cloudflareIp;
            context.Request.Headers["CF-IPCountry"] = "GB";
            provider.GetRequiredService<IHttpContextAccessor>().HttpContext = context;

            var details = provider.GetRequiredService<IHttpRequestDetails>();

            Assert.Equal(expectedIp, details.ClientIP());
            Assert.Equal("GB", details.CloudflareDetectedCountry());
        }

        [Theory]
        [InlineData("tech@renrara.com", "Str0ng.Pass", "Anne-Marie O'Neil", true)]
        [InlineData("Tech <tech@renrara.com>", "Str0ng.Pass", "Anne", false)]
        [InlineData("tech@renrara.com", "alllowercase1", "Anne", false)]
        [InlineData("tech@renrara.com", "Str0ng Pass!", "Anne", false)]
        [InlineData("tech@renrara.com", "Str0ng.Pass", "Anne2", false)]
        [InlineData("tech@renrara.com", "Sh0rt.", "Anne", false)]
        public void CommonUtilValidatesEmailPasswordAndName(string email, string password, string name, bool valid)
        {
            Assert.Equal(valid, CommonUtil.IsValidEmail(email) && CommonUtil.IsValidPassword(password) && CommonUtil.IsValidName(name));
        }

        [Fact]
        public void ValidatorsRejectEmptyValues()
        {
            var filled = new RegistrationForm { Name = "RW5", Note = "", BranchId = Guid.NewGuid(), Count = 1, Data = new object() };
            var empty = new RegistrationForm { Name = "", Note = " \t" };

            Assert.True(Validator.TryValidateObject(filled, new ValidationContext(filled), null, true));
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(empty, new ValidationContext(empty), results, true);
            Assert.Equal(new[] { "BranchId", "Count", "Data", "Name", "Note" }, results.SelectMany(r => r.MemberNames).Order());
        }

        [Theory]
        [InlineData("0A1bFF", new byte[] { 0x0A, 0x1B, 0xFF }, "0A1BFF")]
        [InlineData("A 1b", new byte[] { 0x0A, 0x1B }, "0A1B")]
        public void ConversionRoundTripsHex(string hex, byte[] bytes, string back)
        {
            Assert.Equal(bytes, hex.HexStringToByteArray());
            Assert.Equal(back, bytes.ToHexString());
        }

        [Fact]
        public void ConversionConvertsBase64IpAndLongs()
        {
            Assert.Equal(0xA1Bu, Conversion.HexStringToUint("0xA1B"));
            Assert.Equal("Ulc1IMKj", Conversion.Base64Encode("RW5 £"));
            Assert.Equal("RW5 £", Conversion.Base64Decode("Ulc1IMKj"));
            Assert.Equal(0xC0A80001u, Conversion.IPStringToUint("192.168.0.1"));
            Assert.Equal("192.168.0.1", Conversion.IPUintToString(0xC0A80001));
            Assert.Null(Conversion.IPStringToUint("not an ip"));
            Assert.Equal(new ulong[] { 0, 0x0201 }, Conversion.ByteArrToULongArr(new byte[] { 1, 2 }));
        }

        [Theory]
        [InlineData("ABCDEFGH", 3, "ABC DEF GH")]
        [InlineData("ABCD", 0, "ABCD")]
        public void StringsSplitInChunks(string value, int size, string expected)
        {
            Assert.Equal(expected, value.SplitStringInEqualChunks(size));
        }

        [Fact]
        public void StringAndEnumHelpers()
        {
            Assert.Equal("1234 567890", "1234567890".SplitStringInCustomChunks(new[] { 4, 6 }));
            Assert.Throws<ArgumentException>(() => "12345".SplitStringInCustomChunks(new[] { 2, 2 }));
            Assert.Equal("Device Setup Utility", "DeviceSetupUtility".PascalToSpaceSeparated());
            Assert.Equal("Wi-Fi network", Link.WiFi.GetDescription());
            Assert.Equal("Usb", Link.Usb.GetDescription());
        }

        [Fact]
        public void ApiUtilListsControllerRoutes()
        {
            var html = APIUtil.Explore(typeof(BaseController));

            Assert.Contains("<td>DevicesController</td><td>GET</td><td>api/devices/{serial}</td><td>IActionResult Get(String serial)</td><td>&#9989;</td>", html);
            Assert.Contains("<td class='error-section'>api/devices/branch/{branchId}</td>", html);
            Assert.Contains("<tr class='post'><td>DevicesController</td><td>POST</td><td>api/devices/register</td>", html);
        }

        public enum Link { Usb, [Description("Wi-Fi network")] WiFi }

        public class RegistrationForm
        {
            [IsNotEmpty] public string Name { get; set; }
            [IsNotWhiteSpace] public string Note { get; set; }
            [IsNotEmpty] public Guid BranchId { get; set; }
            [IsNotZero] public int Count { get; set; }
            [IsNotNull] public object Data { get; set; }
        }

        public abstract class BaseController : ControllerBase
        {
        }

        [Route("api/devices")]
        public class DevicesController : BaseController
        {
            [HttpGet("{serial}")]
            public IActionResult Get(string serial) => Ok(serial);

            [HttpGet("branch/{branchId}")]
            public IActionResult Branch(int id) => Ok(id);

            [HttpPost("register")]
            public IActionResult Register([FromBody] string serial) => Ok(serial);
        }
    }
}

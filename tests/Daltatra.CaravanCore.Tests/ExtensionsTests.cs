/*
 * Tests the library's extension methods on small inputs. The covered areas are configuration
 * binding, Serilog levels, Autofac decorator chains, week and date helpers, the request base URL,
 * AutoMapper loading, clock registration and stream copying. The small types above the test class
 * give the decorator and mapping tests something to resolve.
 */
using Autofac;
using AutoMapper;
using Daltatra.CaravanCore.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PommaLabs.KVLite.Extensibility;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Daltatra.CaravanCore.Tests
{
    public class SmtpConfiguration
    {
        public string Host { get; set; }
    }

    public interface IGreeter
    {
        string Name { get; }
    }

    public class BaseGreeter : IGreeter
    {
        public string Name => "base";
    }

    public class FirstGreeter : IGreeter
    {
        private readonly IGreeter _inner;
        /// <summary>
        /// Each greeter wraps the name of the one it decorates, so the final string shows the
        /// nesting.
        /// </summary>
        public FirstGreeter(IGreeter inner) => _inner = inner;
        public string Name => $"first({_inner.Name})";
    }

    public class SecondGreeter : IGreeter
    {
        private readonly IGreeter _inner;
        public SecondGreeter(IGreeter inner) => _inner = inner;
        public string Name => $"second({_inner.Name})";
    }

    public class Source { public int Value { get; set; } }

    public class Target { public int Value { get; set; } }

    public class TestProfile : Profile
    {
        public TestProfile() => CreateMap<Source, Target>();
    }

    public class ExtensionsTests
    {
        /// <summary>
        /// Builds an in-memory configuration from colon-separated key and value pairs; with no
        /// pairs it is empty.
        /// </summary>
        private static IConfiguration Configuration(params (string, string)[] values) =>
            new ConfigurationBuilder().AddInMemoryCollection(values.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2))).Build();

        [Fact]
        public void AddConfigurationSection_BindsSectionNamedAfterTypeAndRegistersIt()
        {
            // Only the key Smtp:Host is supplied, so binding must find the section from the type
            // SmtpConfiguration and return it through the out argument.
            var services = new ServiceCollection().AddConfigurationSection(Configuration(("Smtp:Host", "mail.local")), out SmtpConfiguration section);

            Assert.Equal("mail.local", section.Host);
            // Same, not Equal: the container must hand back the very instance that was bound.
            Assert.Same(section, services.BuildServiceProvider().GetRequiredService<SmtpConfiguration>());
        }

        [Fact]
        public void GetLogLevelFromSource_ReadsSourceElseVerbose()
        {
            var configuration = Configuration(("Logging:LogLevel:Microsoft", "Warning"));

            // A listed source gives its level; an unlisted source, or a configuration without a
            // logging section, falls back to Verbose.
            Assert.Equal(LogEventLevel.Warning, configuration.GetLogLevelFromSource("Microsoft"));
            Assert.Equal(LogEventLevel.Verbose, configuration.GetLogLevelFromSource("System"));
            Assert.Equal(LogEventLevel.Verbose, Configuration().GetLogLevelFromSource("Microsoft"));
        }

        [Fact]
        public void RegisterDecorated_WrapsDecoratorsInOrder()
        {
            var builder = new ContainerBuilder();
            builder.RegisterDecorated<BaseGreeter, IGreeter>(typeof(FirstGreeter), typeof(SecondGreeter));

            // BaseGreeter is innermost, FirstGreeter wraps it and SecondGreeter wraps that, so the
            // last decorator given ends up outermost.
            Assert.Equal("second(first(base))", builder.Build().Resolve<IGreeter>().Name);
        }

        [Fact]
        public void SafeToOADate_ReturnsZeroForDatesTooEarly()
        {
            var date = new DateTime(2026, 12, 18);

            Assert.Equal(date.ToOADate(), date.SafeToOADate());
            // Year 50 lies before the earliest OLE Automation date in year 100, where ToOADate
            // itself throws; the safe version gives 0.
            Assert.Equal(0, new DateTime(50, 1, 1).SafeToOADate());
        }

        [Fact]
        public void WeekBoundsFollowCultureAndMiddayKeepsOffset()
        {
            var wednesday = new DateTimeOffset(2026, 12, 16, 15, 30, 0, TimeSpan.FromHours(2));
            var mondayFirst = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            mondayFirst.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;

            // The sample is a Wednesday afternoon at UTC+2. Invariant culture starts weeks on
            // Sunday, so the bounds are the Sunday before and the Saturday after, at midnight with
            // the offset kept. The Monday-first clone shifts both by a day.
            Assert.Equal(new DateTimeOffset(2026, 12, 13, 0, 0, 0, TimeSpan.FromHours(2)), wednesday.FirstDayOfWeek(CultureInfo.InvariantCulture));
            Assert.Equal(new DateTimeOffset(2026, 12, 19, 0, 0, 0, TimeSpan.FromHours(2)), wednesday.LastDayOfWeek(CultureInfo.InvariantCulture));
            Assert.Equal(new DateTime(2026, 12, 14), wednesday.FirstDayOfWeek(mondayFirst).DateTime);
            Assert.Equal(new DateTime(2026, 12, 20), wednesday.LastDayOfWeek(mondayFirst).DateTime);
            Assert.Equal(new DateTimeOffset(2026, 12, 16, 12, 0, 0, TimeSpan.FromHours(2)), wednesday.Midday());
        }

        [Fact]
        public void GetRequestBaseUrl_IsSchemeAndHostOrNullWithoutContext()
        {
            Assert.Null(new HttpContextAccessor().GetRequestBaseUrl());
            var context = new DefaultHttpContext();
            context.Request.Scheme = "https";
            context.Request.Host = new HostString("api.local:8443");

            Assert.Equal("https://api.local:8443", new HttpContextAccessor { HttpContext = context }.GetRequestBaseUrl());
        }

        [Fact]
        public void AddAutoMapper_LoadsProfilesOfCallingAssembly()
        {
            // No assemblies are passed, so TestProfile must be found in the calling assembly; a
            // mapped Value of 7 proves the map exists.
            var mapper = new ServiceCollection().AddAutoMapper().BuildServiceProvider().GetRequiredService<IMapper>();

            Assert.Equal(7, mapper.Map<Target>(new Source { Value = 7 }).Value);
        }

        [Fact]
        public async Task Clocks_ReplaceEachOtherAndFakeClockHoldsItsTimeInScope()
        {
            var services = new ServiceCollection().AddSystemClock().AddFakeClock();
            using (var scope = services.BuildServiceProvider().CreateScope())
            {
                var first = scope.ServiceProvider.GetRequiredService<IClock>().UtcNow;
                // A real clock would move during the wait; an unchanged value shows the fake
                // clock, which replaced the system one, holds its time.
                await Task.Delay(20);
                Assert.IsType<FakeClock>(scope.ServiceProvider.GetRequiredService<IClock>());
                Assert.Equal(first, scope.ServiceProvider.GetRequiredService<IClock>().UtcNow);
            }

            // Registering the system clock again swaps the fake out for the shared instance, and
            // exactly one IClock registration remains.
            Assert.Same(SystemClock.Instance, services.AddSystemClock().BuildServiceProvider().GetRequiredService<IClock>());
            Assert.Single(services, x => x.ServiceType == typeof(IClock));
        }

        [Fact]
        public async Task ToArray_CopiesMemoryAndOtherStreams()
        {
            var bytes = new byte[] { 1, 2, 3 };

            Assert.Equal(bytes, new MemoryStream(bytes).ToArray());
            Assert.Equal(bytes, new BufferedStream(new MemoryStream(bytes)).ToArray());
            Assert.Equal(bytes, await new MemoryStream(bytes).ToArrayAsync());
            Assert.Equal(bytes, await new BufferedStream(new MemoryStream(bytes)).ToArrayAsync());
        }
    }
}

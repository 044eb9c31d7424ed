/*
 * Builds a resolver chain: a file resolver on one temporary folder, falling back to a file
 * resolver on a second folder, then to a type resolver. Each test checks which source a name
 * yields. xUnit creates a new instance per test, so every test gets fresh temporary folders.
 */
using System;
using System.IO;
using Telerik.Reporting;
using Telerik.Reporting.Services.AspNetCore;
using Telerik.Reporting.Services.Engine;
using Xunit;

namespace ReportsService.Tests
{
    public class ReportResolverTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        private readonly string fallbackFolder = Directory.CreateTempSubdirectory().FullName;

        private readonly IReportResolver resolver;

        public ReportResolverTests()
        {
            File.WriteAllText(Path.Combine(this.folder, "a.trdx"), "A");
            // Written so the error test shows that a file which exists but ends in .txt is still
            // refused.
            File.WriteAllText(Path.Combine(this.folder, "a.txt"), "A");
            File.WriteAllText(Path.Combine(this.fallbackFolder, "b.trdp"), "B");
            this.resolver = new ReportFileResolver(this.folder)
                .AddFallbackResolver(new ReportFileResolver(this.fallbackFolder).AddFallbackResolver(new ReportTypeResolver()));
        }

        [Fact]
        public void ReportFileInItsFolderIsResolved()
        {
            var source = Assert.IsType<UriReportSource>(this.resolver.Resolve("a.trdx"));
            Assert.Equal(Path.Combine(this.folder, "a.trdx"), source.Uri);
        }

        [Fact]
        public void MissingFileIsHandedOnToTheFallback()
        {
            var source = Assert.IsType<UriReportSource>(this.resolver.Resolve("b.trdp"));
            Assert.Equal(Path.Combine(this.fallbackFolder, "b.trdp"), source.Uri);
        }

        [Fact]
        public void TypeNameIsResolvedByTheTypeResolver()
        {
            var source = Assert.IsType<TypeReportSource>(this.resolver.Resolve("System.Text.StringBuilder"));
            // The resolver stores the assembly-qualified name, not the short name it was given.
            Assert.Equal(typeof(System.Text.StringBuilder).AssemblyQualifiedName, source.TypeName);
        }

        [Theory]
        [InlineData("a.txt")]
        [InlineData("nothing.trdx")]
        public void NameThatNothingResolvesIsAnError(string report)
        {
            var error = Assert.Throws<InvalidOperationException>(() => this.resolver.Resolve(report));
            Assert.Equal("A report can't be created from " + report, error.Message);
        }

        [Fact]
        public void ReportOutsideTheFolderIsNotResolved()
        {
            IReportResolver subfolderResolver = new ReportFileResolver(Directory.CreateDirectory(Path.Combine(this.folder, "sub")).FullName);
            Assert.Throws<InvalidOperationException>(() => subfolderResolver.Resolve("../a.trdx"));
            // Both a relative climb out of the folder and an absolute path to a real file outside
            // it must be refused.
            Assert.Throws<InvalidOperationException>(() => subfolderResolver.Resolve(Path.Combine(this.folder, "a.trdx")));
        }

        [Fact]
        public void SecondFallbackIsRefused()
        {
            var fileResolver = new ReportFileResolver(this.folder);
            fileResolver.AddFallbackResolver(new ReportTypeResolver());
            // Assert.Throws passes only for an exception of exactly the base Exception type, not a
            // subclass.
            Assert.Throws<Exception>(() => fileResolver.AddFallbackResolver(new ReportTypeResolver()));
        }
    }
}

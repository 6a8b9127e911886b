/*
 * Checks the managed wrappers over the global assembly cache, using the System.Windows.Forms
 * assembly that defines Form as the known entry. Each helper drains one enumerator into a list,
 * and the tests compare those lists for the whole cache, an exact name and an unknown name.
 */
using System;
using System.Collections.Generic;
using System.GACManagedAccess;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace MOSSControls.Tests
{
    public class GacTests
    {
        // Mono loads System.Windows.Forms from its global assembly cache.
        static readonly string Swf = typeof(Form).Assembly.FullName;

        /// <summary>
        /// Calls GetNextAssembly until it returns null, so a name with no match yields an empty
        /// list, not an exception.
        /// </summary>
        static List<string> Assemblies(string name)
        {
            var e = new AssemblyCacheEnum(name);
            var list = new List<string>();
            for (string s; (s = e.GetNextAssembly()) != null;) list.Add(s);
            return list;
        }

        /// <summary>
        /// Drains install references the same way, stopping at the first null.
        /// </summary>
        static List<InstallReference> References(string name)
        {
            var e = new AssemblyCacheInstallReferenceEnum(name);
            var list = new List<InstallReference>();
            for (InstallReference r; (r = e.GetNextReference()) != null;) list.Add(r);
            return list;
        }

        [Fact]
        public void AssemblyCacheEnum_ListsWholeCacheOrOneName()
        {
            var all = Assemblies(null);
            Assert.Contains(Swf, all);
            Assert.Equal(new[] { Swf }, Assemblies("System.Windows.Forms"));
            Assert.Empty(Assemblies("No.Such.Assembly"));
            // An empty name differs from null: the constructor itself throws COMException instead
            // of listing everything.
            Assert.Throws<COMException>(() => new AssemblyCacheEnum(""));
        }

        [Fact]
        public void InstallReferenceEnum_ListsPackageLinksUntilNoMoreItems()
        {
            var refs = References(Swf);
            Assert.NotEmpty(refs);
            Assert.Empty(References("No.Such.Assembly"));
        }
    }
}

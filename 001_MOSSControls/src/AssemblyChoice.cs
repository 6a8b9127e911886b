using System;
using System.Collections.Generic;
using System.GACManagedAccess;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace MOSSControls
{
    /// <summary>
    /// The assembly choice of the Add Handler and Add Job Definition dialogs: the assemblies loaded in
    /// this process (Assembly items), then those of the global assembly cache that are not loaded
    /// (display name strings, sorted). A GAC entry is loaded only when it is picked.
    /// </summary>
    internal static class AssemblyChoice
    {
        public static void Fill(ComboBox box)
        {
            HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic)
                {
                    box.Items.Add(assembly);
                    loaded.Add(assembly.FullName);
                }
            }
            List<string> gac = new List<string>();
            AssemblyCacheEnum cache = new AssemblyCacheEnum(null);
            for (string name; (name = cache.GetNextAssembly()) != null; )
            {
                if (!loaded.Contains(name))
                    gac.Add(name);
            }
            gac.Sort(StringComparer.OrdinalIgnoreCase);
            box.Items.AddRange(gac.ToArray());
        }

        /// <summary>
        /// The exported classes of the picked item (an Assembly, or a GAC display name loaded here)
        /// that match; none when nothing is picked, and none after a message when it does not load.
        /// </summary>
        public static Type[] Classes(object picked, Func<Type, bool> match)
        {
            try
            {
                Assembly assembly = picked is string ? Assembly.Load((string)picked) : picked as Assembly;
                return assembly == null ? new Type[0]
                    : assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && match(t)).ToArray();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, "MOSSTools", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new Type[0];
            }
        }
    }
}

// Stand-in for Mono.Android: the "Java side" of the process, a table from handles to the objects behind them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Java.Interop
{
    /// <summary>
    /// Every handle the binding sees names one entry here: a managed stand-in of a Java object, a
    /// string, a class, or (for managed Java.Lang.Object types) the object itself. A second table keeps
    /// the managed peer bound to each handle, which GetObject hands back.
    /// </summary>
    internal static class JavaHeap
    {
        static readonly object Gate = new object();
        static readonly Dictionary<IntPtr, object> Objects = new Dictionary<IntPtr, object>();
        static readonly Dictionary<IntPtr, Java.Lang.Object> Peers = new Dictionary<IntPtr, Java.Lang.Object>();
        static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>();
        static long _next = 0x1000;

        public static IntPtr Add(object value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }

            lock (Gate)
            {
                _next += 8;
                var handle = new IntPtr(_next);
                Objects[handle] = value;
                return handle;
            }
        }

        public static object Get(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            lock (Gate)
            {
                return Objects.TryGetValue(handle, out var value) ? value : null;
            }
        }

        public static void Remove(IntPtr handle)
        {
            lock (Gate)
            {
                Objects.Remove(handle);
                Peers.Remove(handle);
            }
        }

        public static void SetPeer(IntPtr handle, Java.Lang.Object peer)
        {
            lock (Gate)
            {
                Peers[handle] = peer;
            }
        }

        public static Java.Lang.Object GetPeer(IntPtr handle)
        {
            lock (Gate)
            {
                return Peers.TryGetValue(handle, out var peer) ? peer : null;
            }
        }

        /// <summary>
        /// Finds the managed stand-in of a Java class: "a/b/C$D" becomes the type "a.b.C+D", searched in
        /// the loaded assemblies, then in those the binding's assembly references, then in the
        /// assemblies beside the program.
        /// </summary>
        public static Type FindClass(string jniName, Assembly bindingAssembly)
        {
            lock (Gate)
            {
                if (Classes.TryGetValue(jniName, out var known))
                {
                    return known;
                }
            }

            var typeName = jniName.Replace('/', '.').Replace('$', '+');
            var found = Search(AppDomain.CurrentDomain.GetAssemblies(), typeName);

            if (found == null && bindingAssembly != null)
            {
                var referenced = new List<Assembly>();
                foreach (var name in bindingAssembly.GetReferencedAssemblies())
                {
                    try
                    {
                        referenced.Add(Assembly.Load(name));
                    }
                    catch
                    {
                    }
                }

                found = Search(referenced, typeName);
            }

            if (found == null)
            {
                found = SearchBaseDirectory(typeName);
            }

            if (found == null)
            {
                throw new Java.Lang.ClassNotFoundException(jniName);
            }

            lock (Gate)
            {
                Classes[jniName] = found;
            }

            return found;
        }

        static Type Search(IEnumerable<Assembly> assemblies, string typeName)
        {
            foreach (var assembly in assemblies)
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }

                var type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        static Type SearchBaseDirectory(string typeName)
        {
            var loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                loaded.Add(assembly.GetName().Name);
            }

            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (loaded.Contains(Path.GetFileNameWithoutExtension(file)))
                {
                    continue;
                }

                try
                {
                    var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(file);
                    var type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
                catch
                {
                }
            }

            return null;
        }
    }
}

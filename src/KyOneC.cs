/*
 * Finds the 1C infobases registered for the current user and the 1C platforms installed on the
 * machine. Bases reads ibases.v8i section by section and turns each Connect line into a shown
 * location and, for server or file bases, a ready command-line argument. Platforms scans versioned
 * folders under both Program Files roots and sorts them. Both build a new list on each call and
 * return it empty when nothing is found. Both take their folders from environment variables, and
 * the tests rely on this to redirect them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ObleRio
{
    // 1C: istifadəçinin qeydiyyatlı bazaları (ibases.v8i) və quraşdırılmış platformalar (1cv8\<versiya>\bin\1cv8.exe)
    public static class KyOneC
    {
        public class Base
        {
            /// <summary>
            /// Where is the location shown to the user; Arg stays null unless the connection is a
            /// server or a file one.
            /// </summary>
            public string Name, Where, Arg;
            public override string ToString() { return Name + " (" + Where + ")"; }
        }

        public class Platform
        {
            public Version Version;
            public string Exe;
            public override string ToString() { return Version.ToString(); }
        }

        // Qovluqlar mühit dəyişənlərindən götürülür (Mono-da GetFolderPath Program Files vermir)
        static string Env(string name) { return Environment.GetEnvironmentVariable(name) ?? ""; }

        public static List<Base> Bases()
        {
            var list = new List<Base>();
            var file = Path.Combine(Env("APPDATA"), "1C", "1CEStart", "ibases.v8i");
            // A missing file means no registered bases, not an error.
            if (!File.Exists(file)) return list;
            foreach (var raw in File.ReadAllLines(file, Encoding.UTF8))
            {
                var line = raw.Trim();
                // A bracketed line starts a new base, and later Connect lines apply to the most
                // recent one; a Connect line before any section is ignored.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    list.Add(new Base { Name = line.Substring(1, line.Length - 2) });
                else if (list.Count > 0 && line.StartsWith("Connect=", StringComparison.OrdinalIgnoreCase))
                {
                    // Srvr="srv1c";Ref="ticaret";  və ya  File="C:\Bases\Demo";
                    var b = list[list.Count - 1];
                    // Drops the eight characters of Connect=.
                    var connect = line.Substring(8);
                    var v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    // Collects each key="value" pair. A repeated key keeps its last value, and
                    // unquoted values are skipped.
                    foreach (Match m in Regex.Matches(connect, "(\\w+)=\"([^\"]*)\""))
                        v[m.Groups[1].Value] = m.Groups[2].Value;
                    // The server form is checked before File. Srvr="srv2";Ref="anbar" gives Where
                    // srv2\anbar and Arg /S"srv2\anbar". A connection matching neither form shows
                    // its raw text and leaves Arg null.
                    if (v.ContainsKey("Srvr") && v.ContainsKey("Ref"))
                        b.Arg = "/S\"" + (b.Where = v["Srvr"] + "\\" + v["Ref"]) + "\"";
                    else if (v.ContainsKey("File"))
                        b.Arg = "/F\"" + (b.Where = v["File"]) + "\"";
                    else
                        b.Where = connect;
                }
            }
            return list;
        }

        public static List<Platform> Platforms()
        {
            var list = new List<Platform>();
            foreach (var root in new[] { Env("ProgramFiles"), Env("ProgramFiles(x86)") })
            {
                var dir = Path.Combine(root, "1cv8");
                // Skips an unset variable, because an empty root would turn dir into the relative
                // path 1cv8.
                if (root.Length == 0 || !Directory.Exists(dir)) continue;
                foreach (var d in Directory.GetDirectories(dir))
                {
                    var exe = Path.Combine(d, "bin", "1cv8.exe");
                    Version ver;
                    // A folder counts only if its name parses as a version and bin\1cv8.exe
                    // exists, so folders such as common, or a version folder without the exe, are
                    // left out.
                    if (Version.TryParse(Path.GetFileName(d), out ver) && File.Exists(exe))
                        list.Add(new Platform { Version = ver, Exe = exe });
                }
            }
            // Ən yeni versiya birinci (forma birincini seçir)
            list.Sort((a, b) => b.Version.CompareTo(a.Version));
            return list;
        }
    }
}

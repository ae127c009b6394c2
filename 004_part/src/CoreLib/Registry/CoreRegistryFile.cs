using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace CoreLib.Registry
{
    /// <summary>
    /// Registry file in the text format of regedit (.reg, REGEDIT4 or version 5.00): loads its keys and values and imports them into the registry.
    /// </summary>
    public class CoreRegistryFile
    {
        private const string HEADER_V5 = "Windows Registry Editor Version 5.00";
        private const string HEADER_V4 = "REGEDIT4";

        private readonly List<RegistryFileKey> keys = new List<RegistryFileKey>();

        public void LoadFromStream(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
                LoadFromString(reader.ReadToEnd());
        }

        public void LoadFromString(string content)
        {
            if (content == null)
                throw new ArgumentNullException("content");

            keys.Clear();
            List<string> lines = JoinContinuedLines(content);
            int first = lines.FindIndex(l => l.Length > 0);
            if (first < 0 || (lines[first] != HEADER_V5 && lines[first] != HEADER_V4))
                throw new FormatException("Not a registry file: the header is missing.");

            bool unicode = lines[first] == HEADER_V5;
            RegistryFileKey key = null;
            foreach (string line in lines.Skip(first + 1))
            {
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string path = line.Substring(1, line.Length - 2);
                    bool delete = path.StartsWith("-");
                    key = new RegistryFileKey(delete ? path.Substring(1) : path, delete);
                    keys.Add(key);
                    continue;
                }

                if (key == null)
                    throw new FormatException("A value comes before any key: " + line);
                key.Values.Add(ParseValue(line, unicode));
            }
        }

        /// <summary>
        /// Writes the loaded keys and values into the registry.
        /// </summary>
        public void Import()
        {
            foreach (RegistryFileKey key in keys)
            {
                int separator = key.Path.IndexOf('\\');
                RegistryKey root = GetRoot(separator < 0 ? key.Path : key.Path.Substring(0, separator));
                string subKey = separator < 0 ? string.Empty : key.Path.Substring(separator + 1);

                if (key.Delete)
                {
                    root.DeleteSubKeyTree(subKey, false);
                    continue;
                }

                using (RegistryKey target = root.CreateSubKey(subKey))
                {
                    foreach (RegistryFileValue value in key.Values)
                    {
                        if (value.Delete)
                            target.DeleteValue(value.Name, false);
                        else
                            target.SetValue(value.Name, value.Data, value.Kind);
                    }
                }
            }
        }

        private static List<string> JoinContinuedLines(string content)
        {
            var lines = new List<string>();
            var builder = new StringBuilder();
            foreach (string raw in content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                string line = raw.Trim();
                if (line.EndsWith("\\"))
                {
                    builder.Append(line, 0, line.Length - 1);
                    continue;
                }
                builder.Append(line);
                lines.Add(builder.ToString());
                builder.Clear();
            }
            if (builder.Length > 0)
                lines.Add(builder.ToString());
            return lines;
        }

        private static RegistryKey GetRoot(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "HKEY_USERS":
                case "HKU":
                    return Microsoft.Win32.Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                case "HKCC":
                    return Microsoft.Win32.Registry.CurrentConfig;
                default:
                    throw new FormatException("Unknown registry root " + name);
            }
        }

        private static RegistryFileValue ParseValue(string line, bool unicode)
        {
            int index;
            string name;
            if (line.StartsWith("@"))
            {
                name = string.Empty;
                index = 1;
            }
            else if (line.StartsWith("\""))
            {
                name = ReadQuoted(line, 0, out index);
            }
            else
            {
                throw new FormatException("Invalid value line: " + line);
            }

            if (index >= line.Length || line[index] != '=')
                throw new FormatException("Invalid value line: " + line);
            string data = line.Substring(index + 1).Trim();

            if (data == "-")
                return new RegistryFileValue(name, RegistryValueKind.Unknown, null, true);
            if (data.StartsWith("\""))
                return new RegistryFileValue(name, RegistryValueKind.String, ReadQuoted(data, 0, out index), false);
            if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
                return new RegistryFileValue(name, RegistryValueKind.DWord, unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber)), false);
            if (data.StartsWith("hex", StringComparison.OrdinalIgnoreCase))
                return ParseHex(name, data, unicode);

            throw new FormatException("Invalid value data: " + line);
        }

        private static RegistryFileValue ParseHex(string name, string data, bool unicode)
        {
            int colon = data.IndexOf(':');
            if (colon < 0)
                throw new FormatException("Invalid value data: " + data);

            int type = 3;
            string prefix = data.Substring(0, colon);
            if (prefix.Length > 3)
                type = int.Parse(prefix.Substring(4, prefix.Length - 5), NumberStyles.HexNumber);

            byte[] bytes = data.Substring(colon + 1)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => byte.Parse(b.Trim(), NumberStyles.HexNumber))
                .ToArray();

            Encoding encoding = unicode ? Encoding.Unicode : Encoding.Default;
            switch (type)
            {
                case 1:
                    return new RegistryFileValue(name, RegistryValueKind.String, encoding.GetString(bytes).TrimEnd('\0'), false);
                case 2:
                    return new RegistryFileValue(name, RegistryValueKind.ExpandString, encoding.GetString(bytes).TrimEnd('\0'), false);
                case 4:
                    return new RegistryFileValue(name, RegistryValueKind.DWord, BitConverter.ToInt32(bytes, 0), false);
                case 7:
                    return new RegistryFileValue(name, RegistryValueKind.MultiString,
                        encoding.GetString(bytes).TrimEnd('\0').Split('\0'), false);
                case 11:
                    return new RegistryFileValue(name, RegistryValueKind.QWord, BitConverter.ToInt64(bytes, 0), false);
                default:
                    return new RegistryFileValue(name, RegistryValueKind.Binary, bytes, false);
            }
        }

        /// <summary>
        /// Reads a quoted string with \\ and \" escapes; end is the index after the closing quote.
        /// </summary>
        private static string ReadQuoted(string text, int start, out int end)
        {
            var builder = new StringBuilder();
            for (int i = start + 1; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    builder.Append(text[++i]);
                }
                else if (c == '"')
                {
                    end = i + 1;
                    return builder.ToString();
                }
                else
                {
                    builder.Append(c);
                }
            }
            throw new FormatException("Unterminated string: " + text);
        }

        private class RegistryFileKey
        {
            public RegistryFileKey(string path, bool delete)
            {
                Path = path;
                Delete = delete;
                Values = new List<RegistryFileValue>();
            }

            public string Path { get; private set; }
            public bool Delete { get; private set; }
            public List<RegistryFileValue> Values { get; private set; }
        }

        private class RegistryFileValue
        {
            public RegistryFileValue(string name, RegistryValueKind kind, object data, bool delete)
            {
                Name = name;
                Kind = kind;
                Data = data;
                Delete = delete;
            }

            public string Name { get; private set; }
            public RegistryValueKind Kind { get; private set; }
            public object Data { get; private set; }
            public bool Delete { get; private set; }
        }
    }
}

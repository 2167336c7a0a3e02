using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using SystemHelper;

namespace Tests
{
    /// <summary>
    /// The machine that the tests run on: an SMBIOS table file for the firmware-table stand-in
    /// (stubs/native, read through SAR_SMBIOS_TABLE), and SystemHelperFactory started as far as Mono allows.
    /// </summary>
    internal static class TestMachine
    {
        public const string ServiceTag = "7QK2X93";
        public const string MotherboardPPID = "/7QK2X93/CNCMK0099K00NJ/";
        public const string PlatformId = "0A5C";
        public const string BiosVersion = "1.12.0";
        public const ushort ExcaliburTokenId = 0x800F;

        private static readonly object Sync = new object();
        private static bool _smbiosWritten;
        private static bool _factoryStarted;

        /// <summary>Makes sure that the firmware-table stand-in answers with this machine's table.</summary>
        public static void EnsureSmbios()
        {
            lock (Sync)
            {
                if (_smbiosWritten)
                    return;
                string path = Path.Combine(TestDirs.Create(), "smbios.bin");
                File.WriteAllBytes(path, BuildTable());
                Environment.SetEnvironmentVariable("SAR_SMBIOS_TABLE", path);
                _smbiosWritten = true;
            }
        }

        /// <summary>
        /// Runs SystemHelperFactory.Initializer(true). Its SMBIOS part works here; its WMI part (PartitionHelper,
        /// root\microsoft\windows\storage) throws under Mono, so the factory is then marked started as it is on Windows.
        /// </summary>
        public static SystemHelperFactory StartFactory()
        {
            EnsureSmbios();
            lock (Sync)
            {
                SystemHelperFactory factory = SystemHelperFactory.Instance;
                if (!_factoryStarted)
                {
                    try
                    {
                        factory.Initializer(true);
                    }
                    catch (PartitionHelperException ex) when (ex.InnerException is NotImplementedException)
                    {
                        typeof(SystemHelperFactory).GetField("FactoryInitialized", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(factory, true);
                    }
                    _factoryStarted = true;
                }
                return factory;
            }
        }

        private static byte[] BuildTable()
        {
            var table = new MemoryStream();
            // Type 0: BIOS information, BiosVersion is string 2.
            AddRecord(table, 0, 0x0000, new byte[20] { 1, 2, 0, 0xE0, 3, 0xFF, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 12 },
                "Torritix Inc.", BiosVersion, "05/10/2026");
            // Type 2: baseboard, SerialNumber is string 2.
            AddRecord(table, 2, 0x0200, new byte[11] { 1, 0, 0, 2, 0, 1, 0, 0, 0, 10, 0 }, "Torritix Inc.", MotherboardPPID);
            // Type 3: system enclosure (notebook), SerialNumber is string 2.
            AddRecord(table, 3, 0x0300, new byte[15] { 1, 0x0A, 0, 2, 0, 3, 3, 3, 2, 0, 0, 0, 0, 0, 1 }, "Torritix Inc.", ServiceTag);
            // Type 11: OEM strings, the platform id (tagged "1") is the last one.
            AddRecord(table, 11, 0x0B00, new byte[] { 3 }, "Torritix System", "34[Feature - 001]", "1[" + PlatformId + "]");
            // Type 0xDA: DA calling interface and its tokens (the Excalibur token 0x800F among them).
            var tokens = new List<byte> { 0xB2, 0x00, 0x00, 0x0F, 0x00, 0x00, 0x00 };
            foreach (ushort[] token in new[] { new ushort[] { 982, 0x0C1, 1 }, new ushort[] { ExcaliburTokenId, 0, 0x0200 }, new ushort[] { 0xFFFF, 0, 0 } })
                foreach (ushort value in token)
                    tokens.AddRange(BitConverter.GetBytes(value));
            AddRecord(table, 0xDA, 0xDA00, tokens.ToArray());
            // Type 127: end of table.
            AddRecord(table, 127, 0x7F00, new byte[0]);

            byte[] data = table.ToArray();
            var raw = new MemoryStream();
            raw.Write(new byte[] { 0, 3, 4, 0 }, 0, 4);
            raw.Write(BitConverter.GetBytes((uint)data.Length), 0, 4);
            raw.Write(data, 0, data.Length);
            return raw.ToArray();
        }

        private static void AddRecord(Stream table, byte type, ushort handle, byte[] formatted, params string[] strings)
        {
            table.WriteByte(type);
            table.WriteByte((byte)(4 + formatted.Length));
            table.Write(BitConverter.GetBytes(handle), 0, 2);
            table.Write(formatted, 0, formatted.Length);
            foreach (string s in strings)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(s);
                table.Write(bytes, 0, bytes.Length);
                table.WriteByte(0);
            }
            if (strings.Length == 0)
                table.WriteByte(0);
            table.WriteByte(0);
        }
    }
}

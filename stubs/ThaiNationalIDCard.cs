// Replacement for the PCSC and ThaiNationalIDCard NuGet packages (not served here): reads the Thai national ID card over PC/SC through Debian's libpcsclite.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    public class PCSCException : Exception
    {
        public PCSCException(string function, long code) : base($"{function} failed: 0x{code:X8}") { }
    }
}

namespace ThaiNationalIDCard
{
    using PCSC;

    public class Personal
    {
        public string Citizenid { get; set; } = "";
        public string Th_Prefix { get; set; } = "";
        public string Th_Firstname { get; set; } = "";
        public string Th_Lastname { get; set; } = "";
        public string En_Prefix { get; set; } = "";
        public string En_Firstname { get; set; } = "";
        public string En_Lastname { get; set; } = "";
        public DateTime Birthday { get; set; }
        public string Sex { get; set; } = "";
        public string Address { get; set; } = "";
        public DateTime Issue { get; set; }
        public DateTime Expire { get; set; }
        public string Issuer { get; set; } = "";
        public byte[]? PhotoRaw { get; set; }
    }

    public class ThaiIDCard
    {
        // On 64-bit Linux, pcsc-lite's DWORD, LONG and SCARDCONTEXT are C longs: 8 bytes wide.
        private const string Library = "libpcsclite.so.1";
        private const long ScopeSystem = 2, ShareShared = 2, ProtocolT0OrT1 = 3, LeaveCard = 0;
        private const long NoReadersAvailable = 0x8010002E;
        private static readonly CultureInfo BuddhistEra = new CultureInfo("th-TH") { DateTimeFormat = { Calendar = new ThaiBuddhistCalendar() } };
        private static readonly byte[] SelectApplet = { 0x00, 0xA4, 0x04, 0x00, 0x08, 0xA0, 0x00, 0x00, 0x00, 0x54, 0x48, 0x00, 0x01 };

        [DllImport(Library)] private static extern IntPtr SCardEstablishContext(IntPtr scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);
        [DllImport(Library)] private static extern IntPtr SCardListReaders(IntPtr context, string? groups, byte[]? readers, ref IntPtr length);
        [DllImport(Library)] private static extern IntPtr SCardConnect(IntPtr context, string reader, IntPtr shareMode, IntPtr protocols, out IntPtr card, out IntPtr activeProtocol);
        [DllImport(Library)] private static extern IntPtr SCardDisconnect(IntPtr card, IntPtr disposition);
        [DllImport(Library)] private static extern IntPtr SCardTransmit(IntPtr card, IntPtr[] sendPci, byte[] send, IntPtr sendLength, IntPtr receivePci, byte[] receive, ref IntPtr receiveLength);

        private readonly IntPtr context;

        public ThaiIDCard()
        {
            Check("SCardEstablishContext", SCardEstablishContext((IntPtr)ScopeSystem, IntPtr.Zero, IntPtr.Zero, out context));
        }

        private static void Check(string function, IntPtr result)
        {
            if (result != IntPtr.Zero) throw new PCSCException(function, (uint)result.ToInt64());
        }

        public string[] GetReaders()
        {
            var length = IntPtr.Zero;
            var result = SCardListReaders(context, null, null, ref length);
            if ((uint)result.ToInt64() == NoReadersAvailable) return new string[0];
            Check("SCardListReaders", result);
            var names = new byte[length.ToInt64()];
            Check("SCardListReaders", SCardListReaders(context, null, names, ref length));
            return Encoding.ASCII.GetString(names, 0, (int)length.ToInt64()).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Personal? readAllPhoto(string reader)
        {
            Check("SCardConnect", SCardConnect(context, reader, (IntPtr)ShareShared, (IntPtr)ProtocolT0OrT1, out IntPtr card, out IntPtr protocol));
            try
            {
                var pci = new[] { protocol, (IntPtr)(2 * IntPtr.Size) };
                var selected = Transmit(card, pci, SelectApplet);
                if (selected[selected.Length - 2] != 0x61 && selected[selected.Length - 2] != 0x90) return null;

                var thaiName = ReadText(card, pci, 0x0011, 0x64).Split('#');
                var englishName = ReadText(card, pci, 0x0075, 0x64).Split('#');
                var photo = Enumerable.Range(0, 20).SelectMany(chunk => Read(card, pci, 0x017B + chunk * 0xFF, 0xFF)).ToArray();
                return new Personal
                {
                    Citizenid = ReadText(card, pci, 0x0004, 0x0D),
                    Th_Prefix = thaiName[0].Trim(),
                    Th_Firstname = thaiName.ElementAtOrDefault(1)?.Trim() ?? "",
                    Th_Lastname = thaiName.ElementAtOrDefault(3)?.Trim() ?? "",
                    En_Prefix = englishName[0].Trim(),
                    En_Firstname = englishName.ElementAtOrDefault(1)?.Trim() ?? "",
                    En_Lastname = englishName.ElementAtOrDefault(3)?.Trim() ?? "",
                    Birthday = ReadDate(card, pci, 0x00D9),
                    Sex = ReadText(card, pci, 0x00E1, 0x01),
                    Issuer = ReadText(card, pci, 0x00F6, 0x64),
                    Issue = ReadDate(card, pci, 0x0167),
                    Expire = ReadDate(card, pci, 0x016F),
                    Address = string.Join(" ", ReadText(card, pci, 0x1579, 0x64).Split('#').Select(part => part.Trim()).Where(part => part.Length > 0)),
                    PhotoRaw = photo,
                };
            }
            finally
            {
                SCardDisconnect(card, (IntPtr)LeaveCard);
            }
        }

        private static byte[] Transmit(IntPtr card, IntPtr[] pci, byte[] command)
        {
            var response = new byte[258];
            var length = (IntPtr)response.Length;
            Check("SCardTransmit", SCardTransmit(card, pci, command, (IntPtr)command.Length, IntPtr.Zero, response, ref length));
            return response.Take((int)length.ToInt64()).ToArray();
        }

        // Reads one field: the card's read command, then GET RESPONSE for its data; the status word is left off.
        private static byte[] Read(IntPtr card, IntPtr[] pci, int offset, byte length)
        {
            Transmit(card, pci, new byte[] { 0x80, 0xB0, (byte)(offset >> 8), (byte)offset, 0x02, 0x00, length });
            var response = Transmit(card, pci, new byte[] { 0x00, 0xC0, 0x00, 0x00, length });
            return response.Take(response.Length - 2).ToArray();
        }

        // The card's text is TIS-620 (code page 874).
        private static string ReadText(IntPtr card, IntPtr[] pci, int offset, byte length) => Encoding.GetEncoding(874).GetString(Read(card, pci, offset, length)).Trim();

        // Dates are yyyyMMdd in the Buddhist era; one that does not parse (a card for life) stays DateTime's default.
        private static DateTime ReadDate(IntPtr card, IntPtr[] pci, int offset) =>
            DateTime.TryParseExact(ReadText(card, pci, offset, 0x08), "yyyyMMdd", BuddhistEra, DateTimeStyles.None, out var date) ? date : default;
    }
}

/*
 * Decides whether a file on disk is a PE executable image rather than a DLL by reading its headers
 * directly from the file. The DOS header is read at offset zero, and its NewHeaderOffset locates
 * the PE signature and file header. For the listed machine types, the same offset is reread as the
 * full 32-bit or 64-bit NT headers so the optional header magic can be checked. Every header goes
 * through ReadStructure, which copies raw bytes into unmanaged memory and marshals them into the
 * matching struct. Missing files and headers cut short by the end of the file yield false rather
 * than an exception.
 */
using System.IO;
using System.Runtime.InteropServices;
using System;
internal static class PeFileChecker {
    /// <summary>
    /// Returns true when no check rejects the file; a machine value outside the three listed ones
    /// skips the optional header test and also ends in true.
    /// </summary>
    public static bool IsStandaloneExecutable(string path) {
        if (!File.Exists(path)) {
            return false;
        }
        try {
            using (FileStream stream = File.OpenRead(path)) {
                DosHeader dosHeader = ReadDosHeader(stream);
                // "MZ"
                if (dosHeader.Magic != 0x5A4D) {
                    return false;
                }
                // NewHeaderOffset is the file position of the PE signature; a value past the end
                // of a short file makes the read fall short, so the method returns false.
                var signatureHeader = ReadSignatureHeader(stream, dosHeader);
                // "PE\0\0"
                if (signatureHeader.Signature != 0x00004550u) {
                    return false;
                }
                // IMAGE_FILE_DLL
                if ((signatureHeader.FileHeader.Characteristics & 0x2000) != 0) {
                    return false;
                }
                switch (signatureHeader.FileHeader.Machine) {
                // i386
                case 0x014C:
                    // Only the signature and file header have been read so far; the stream is
                    // rewound to the same offset and the larger structure reread so the optional
                    // header that follows can be checked.
                    var ntHeaders32 = ReadNtHeaders32(stream, dosHeader);
                    return HasPe32OptionalHeader(ntHeaders32);
                // IA64
                case 0x0200:
                // AMD64
                case 0x8664:
                    var ntHeaders64 = ReadNtHeaders64(stream, dosHeader);
                    return HasPe64OptionalHeader(ntHeaders64);
                default:
                    break;
                }
            }
        } catch (InvalidOperationException) {
            return false;
        }
        return true;
    }
    private static bool HasPe32OptionalHeader(NtHeaders32 headers) {
        // The optional header magic is compared with the value expected for the 32-bit layout, so
        // an i386 file carrying the 64-bit layout fails here.
        return headers.OptionalHeader.Magic == 0x10B;
    }
    private static bool HasPe64OptionalHeader(NtHeaders64 headers) {
        return headers.OptionalHeader.Magic == 0x20B;
    }
    private static DosHeader ReadDosHeader(Stream stream) {
        const SeekOrigin origin = SeekOrigin.Begin;
        stream.Seek(0L, origin);
        return ReadStructure<DosHeader>(stream);
    }
    private static PeSignatureHeader ReadSignatureHeader(Stream stream, DosHeader dosHeader) {
        stream.Seek(dosHeader.NewHeaderOffset, SeekOrigin.Begin);
        return ReadStructure<PeSignatureHeader>(stream);
    }
    private static NtHeaders32 ReadNtHeaders32(Stream stream, DosHeader dosHeader) {
        stream.Seek(dosHeader.NewHeaderOffset, SeekOrigin.Begin);
        return ReadStructure<NtHeaders32>(stream);
    }
    private static NtHeaders64 ReadNtHeaders64(Stream stream, DosHeader dosHeader) {
        stream.Seek(dosHeader.NewHeaderOffset, SeekOrigin.Begin);
        return ReadStructure<NtHeaders64>(stream);
    }
    /// <summary>
    /// Reads exactly Marshal.SizeOf(T) bytes from the current position. A single Read call that
    /// returns fewer bytes counts as failure and is signalled by InvalidOperationException, which
    /// IsStandaloneExecutable catches. The bytes are copied into a CoTaskMem buffer and marshalled
    /// into T, and the finally block frees the buffer on every path, including the throwing ones.
    /// </summary>
    private static T ReadStructure<T>(Stream stream) {
        int size = Marshal.SizeOf(typeof(T));
        IntPtr buffer = IntPtr.Zero;
        try {
            buffer = Marshal.AllocCoTaskMem(size);
            if (buffer == IntPtr.Zero) {
                throw new InvalidOperationException();
            }
            byte[] bytes = new byte[size];
            int bytesRead = stream.Read(bytes, 0, size);
            if (bytesRead != size) {
                throw new InvalidOperationException();
            }
            Marshal.Copy(bytes, 0, buffer, size);
            return (T)Marshal.PtrToStructure(buffer, typeof(T));
        } finally {
            if (buffer != IntPtr.Zero) {
                Marshal.FreeCoTaskMem(buffer);
            }
        }
    }
    /// <summary>
    /// Field order and widths mirror the on-disk layout because ReadStructure marshals the raw
    /// bytes into this struct in sequence. Reordering, adding or resizing a field shifts every
    /// later one; for example, NewHeaderOffset is read here as the last four of 64 bytes.
    /// </summary>
    public struct DosHeader {
        public readonly ushort Magic;
        public readonly ushort BytesOnLastPage;
        public readonly ushort PagesInFile;
        public readonly ushort Relocations;
        public readonly ushort HeaderParagraphs;
        public readonly ushort MinAllocParagraphs;
        public readonly ushort MaxAllocParagraphs;
        public readonly ushort InitialSs;
        public readonly ushort InitialSp;
        public readonly ushort Checksum;
        public readonly ushort InitialIp;
        public readonly ushort InitialCs;
        public readonly ushort RelocationTableOffset;
        public readonly ushort OverlayNumber;
        public readonly uint Reserved1;
        public readonly uint Reserved2;
        public readonly ushort OemId;
        public readonly ushort OemInfo;
        public readonly uint Reserved3;
        public readonly uint Reserved4;
        public readonly uint Reserved5;
        public readonly uint Reserved6;
        public readonly uint Reserved7;
        public readonly int NewHeaderOffset;
    }
    /// <summary>
    /// The signature, file header and optional header are laid out back to back, so the optional
    /// header starts right after the 20-byte file header, at offset 24.
    /// </summary>
    public struct NtHeaders64 {
        public readonly uint Signature;
        public readonly FileHeader FileHeader;
        public readonly OptionalHeader64 OptionalHeader;
    }
    public struct NtHeaders32 {
        public readonly uint Signature;
        public readonly FileHeader FileHeader;
        public readonly OptionalHeader32 OptionalHeader;
    }
    /// <summary>
    /// A prefix of the NT headers that stops after the file header, so the machine and flags can be
    /// read before choosing which optional header layout to read.
    /// </summary>
    public struct PeSignatureHeader {
        public readonly uint Signature;
        public readonly FileHeader FileHeader;
    }
    /// <summary>
    /// Differs from the 32-bit form by having no BaseOfData and by using 64-bit ImageBase and stack
    /// and heap sizes. The layout only lines up with the file while the marshalled offsets match,
    /// so the field widths must stay as declared.
    /// </summary>
    public struct OptionalHeader64 {
        public readonly ushort Magic;
        public readonly byte MajorLinkerVersion;
        public readonly byte MinorLinkerVersion;
        public readonly uint SizeOfCode;
        public readonly uint SizeOfInitializedData;
        public readonly uint SizeOfUninitializedData;
        public readonly uint AddressOfEntryPoint;
        public readonly uint BaseOfCode;
        public readonly ulong ImageBase;
        public readonly uint SectionAlignment;
        public readonly uint FileAlignment;
        public readonly ushort MajorOperatingSystemVersion;
        public readonly ushort MinorOperatingSystemVersion;
        public readonly ushort MajorImageVersion;
        public readonly ushort MinorImageVersion;
        public readonly ushort MajorSubsystemVersion;
        public readonly ushort MinorSubsystemVersion;
        public readonly uint Win32VersionValue;
        public readonly uint SizeOfImage;
        public readonly uint SizeOfHeaders;
        public readonly uint CheckSum;
        public readonly ushort Subsystem;
        public readonly ushort DllCharacteristics;
        public readonly ulong SizeOfStackReserve;
        public readonly ulong SizeOfStackCommit;
        public readonly ulong SizeOfHeapReserve;
        public readonly ulong SizeOfHeapCommit;
        public readonly uint LoaderFlags;
        public readonly uint NumberOfRvaAndSizes;
    }
    public struct FileHeader {
        public readonly ushort Machine;
        public readonly ushort NumberOfSections;
        public readonly uint TimeDateStamp;
        public readonly uint PointerToSymbolTable;
        public readonly uint NumberOfSymbols;
        public readonly ushort SizeOfOptionalHeader;
        public readonly ushort Characteristics;
    }
    public struct OptionalHeader32 {
        public readonly ushort Magic;
        public readonly byte MajorLinkerVersion;
        public readonly byte MinorLinkerVersion;
        public readonly uint SizeOfCode;
        public readonly uint SizeOfInitializedData;
        public readonly uint SizeOfUninitializedData;
        public readonly uint AddressOfEntryPoint;
        public readonly uint BaseOfCode;
        public readonly uint BaseOfData;
        public readonly uint ImageBase;
        public readonly uint SectionAlignment;
        public readonly uint FileAlignment;
        public readonly ushort MajorOperatingSystemVersion;
        public readonly ushort MinorOperatingSystemVersion;
        public readonly ushort MajorImageVersion;
        public readonly ushort MinorImageVersion;
        public readonly ushort MajorSubsystemVersion;
        public readonly ushort MinorSubsystemVersion;
        public readonly uint Win32VersionValue;
        public readonly uint SizeOfImage;
        public readonly uint SizeOfHeaders;
        public readonly uint CheckSum;
        public readonly ushort Subsystem;
        public readonly ushort DllCharacteristics;
        public readonly uint SizeOfStackReserve;
        public readonly uint SizeOfStackCommit;
        public readonly uint SizeOfHeapReserve;
        public readonly uint SizeOfHeapCommit;
        public readonly uint LoaderFlags;
        public readonly uint NumberOfRvaAndSizes;
    }
}

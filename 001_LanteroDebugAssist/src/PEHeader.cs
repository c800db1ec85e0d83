/*
 * Decodes the fixed-layout headers of a PE image from a byte array into plain structs, one field
 * at a time, with BitConverter reading at an offset that advances by each field's width. Every
 * struct has FromByteArray(arr, ref startIndex), which fills its fields in declaration order and
 * leaves startIndex just past the bytes it consumed, so reads chain. The NT header structs read a
 * signature, then pass the same index to the file header and then the optional header, and each
 * optional header passes it to its sixteen data directories in turn. No struct checks magic
 * values, counts or sizes: the caller supplies where each header starts and picks the 32- or
 * 64-bit variant.
 */
using System;
using System.IO;

namespace Lantero.DebugAssist
{
    /// <summary>
    /// The 64-byte DOS header: thirty 16-bit words followed by one 32-bit offset. FromByteArray
    /// depends on the fields being declared in on-disk order, so adding, removing or moving a field
    /// needs the matching read at the same place. As with every struct here, FromByteArray changes
    /// the instance it is called on. Calling it through a property or a readonly field works on a
    /// copy, and the parsed values are lost.
    /// </summary>
    public struct IMAGE_DOS_HEADER
    {
        public Int16 e_magic;       // Magic number [should be 0x5A4D, "MZ"]
        public Int16 e_cblp;    // Bytes on last page of file
        public Int16 e_cp;      // Pages in file
        public Int16 e_crlc;    // Relocations
        public Int16 e_cparhdr; // Size of header in paragraphs
        public Int16 e_minalloc;    // Minimum extra paragraphs needed
        public Int16 e_maxalloc;    // Maximum extra paragraphs needed
        public Int16 e_ss;      // Initial (relative) SS value
        public Int16 e_sp;      // Initial SP value
        public Int16 e_csum;    // Checksum
        public Int16 e_ip;      // Initial IP value
        public Int16 e_cs;      // Initial (relative) CS value
        public Int16 e_lfarlc;  // File address of relocation table
        public Int16 e_ovno;    // Overlay number
        public Int16 e_res_0;   // Reserved words
        public Int16 e_res_1;   // Reserved words
        public Int16 e_res_2;   // Reserved words
        public Int16 e_res_3;   // Reserved words
        public Int16 e_oemid;   // OEM identifier (for e_oeminfo)
        public Int16 e_oeminfo; // OEM information; e_oemid specific
        public Int16 e_res2_0;  // Reserved words
        public Int16 e_res2_1;  // Reserved words
        public Int16 e_res2_2;  // Reserved words
        public Int16 e_res2_3;  // Reserved words
        public Int16 e_res2_4;  // Reserved words
        public Int16 e_res2_5;  // Reserved words
        public Int16 e_res2_6;  // Reserved words
        public Int16 e_res2_7;  // Reserved words
        public Int16 e_res2_8;  // Reserved words
        public Int16 e_res2_9;  // Reserved words
        public UInt32 e_lfanew;      // File address of new exe header

        /// <summary>
        /// Consumes exactly 64 bytes. Starting from 0, e_lfanew comes from bytes 60 to 63 and
        /// startIndex ends at 64. BitConverter uses the host's byte order, which matches the
        /// little-endian PE layout only on little-endian machines. If fewer than 64 bytes remain,
        /// BitConverter throws partway through. Because fields are assigned as the reads go and
        /// startIndex is passed by reference, the earlier fields and the caller's index are already
        /// updated when that happens.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            // Each word is read as Int16, so a stored value of 0x8000 or more comes back negative,
            // and comparisons with unsigned constants need a cast.
            e_magic = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_cblp = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_cp = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_crlc = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_cparhdr = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_minalloc = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_maxalloc = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_ss = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_sp = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_csum = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_ip = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_cs = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_lfarlc = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_ovno = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res_0 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res_1 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res_2 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res_3 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_oemid = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_oeminfo = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_0 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_1 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_2 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_3 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_4 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_5 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_6 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_7 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_8 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            e_res2_9 = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            // Only this field is read unsigned. Before it can serve as the startIndex for the NT
            // headers, it must be converted to int.
            e_lfanew = BitConverter.ToUInt32(arr, startIndex);
            startIndex += 4;
        }
    }

    /// <summary>
    /// One eight-byte entry of the optional header's directory table: a relative virtual address
    /// and a size, both read as signed. In PE files an unused entry is an all-zero pair, and
    /// nothing here tests for it.
    /// </summary>
    public struct IMAGE_DATA_DIRECTORY
    {
        public Int32 VirtualAddress;
        public Int32 Size;

        /// <summary>
        /// Reads two 32-bit values and advances startIndex by 8. The optional headers call this
        /// directly on their DataDirectory fields, which updates those fields in place rather than
        /// a copy.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            VirtualAddress = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            Size = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
        }
    }

    /// <summary>
    /// The 32-bit optional header, 224 bytes when read: 96 bytes of scalar fields, then 128 bytes
    /// for sixteen data directories. Compared with the 64-bit form, it has BaseOfData and keeps
    /// ImageBase and the four stack and heap sizes at 32 bits.
    /// </summary>
    public struct IMAGE_OPTIONAL_HEADER32
    {
        public Int16 Magic;
        public byte MajorLinkerVersion;
        public byte MinorLinkerVersion;
        public Int32 SizeOfCode;
        public Int32 SizeOfInitializedData;
        public Int32 SizeOfUninitializedData;
        public Int32 AddressOfEntryPoint;
        public Int32 BaseOfCode;
        public Int32 BaseOfData;
        public Int32 ImageBase;
        public Int32 SectionAlignment;
        public Int32 FileAlignment;
        public Int16 MajorOperatingSystemVersion;
        public Int16 MinorOperatingSystemVersion;
        public Int16 MajorImageVersion;
        public Int16 MinorImageVersion;
        public Int16 MajorSubsystemVersion;
        public Int16 MinorSubsystemVersion;
        public Int32 Win32VersionValue;
        public Int32 SizeOfImage;
        public Int32 SizeOfHeaders;
        public Int32 CheckSum;
        public Int16 Subsystem;
        public Int16 DllCharacteristics;
        public Int32 SizeOfStackReserve;
        public Int32 SizeOfStackCommit;
        public Int32 SizeOfHeapReserve;
        public Int32 SizeOfHeapCommit;
        public Int32 LoaderFlags;
        public Int32 NumberOfRvaAndSizes;
        /// <summary>
        /// The table is sixteen named fields rather than an array, so it is stored inline in the
        /// struct and is reached by field name, not by index.
        /// </summary>
        public IMAGE_DATA_DIRECTORY DataDirectory_0;
        public IMAGE_DATA_DIRECTORY DataDirectory_1;
        public IMAGE_DATA_DIRECTORY DataDirectory_2;
        public IMAGE_DATA_DIRECTORY DataDirectory_3;
        public IMAGE_DATA_DIRECTORY DataDirectory_4;
        public IMAGE_DATA_DIRECTORY DataDirectory_5;
        public IMAGE_DATA_DIRECTORY DataDirectory_6;
        public IMAGE_DATA_DIRECTORY DataDirectory_7;
        public IMAGE_DATA_DIRECTORY DataDirectory_8;
        public IMAGE_DATA_DIRECTORY DataDirectory_9;
        public IMAGE_DATA_DIRECTORY DataDirectory_10;
        public IMAGE_DATA_DIRECTORY DataDirectory_11;
        public IMAGE_DATA_DIRECTORY DataDirectory_12;
        public IMAGE_DATA_DIRECTORY DataDirectory_13;
        public IMAGE_DATA_DIRECTORY DataDirectory_14;
        public IMAGE_DATA_DIRECTORY DataDirectory_15;


        /// <summary>
        /// Reads the scalars in file order, then the directory table. From startIndex 0, the table
        /// begins at 96 and startIndex ends at 224. Magic is read but never examined. Fed the bytes
        /// of a 64-bit header, this method raises no error and yields wrong BaseOfData, ImageBase
        /// and everything from SizeOfStackReserve onward.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            Magic = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            // The linker versions are single bytes taken by direct indexing. A short array
            // therefore throws IndexOutOfRangeException here, where BitConverter reads would throw
            // ArgumentException or ArgumentOutOfRangeException.
            MajorLinkerVersion = arr[startIndex];
            startIndex += 1;
            MinorLinkerVersion = arr[startIndex];
            startIndex += 1;
            SizeOfCode = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfInitializedData = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfUninitializedData = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            AddressOfEntryPoint = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            BaseOfCode = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            BaseOfData = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            ImageBase = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SectionAlignment = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            FileAlignment = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            MajorOperatingSystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorOperatingSystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MajorImageVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorImageVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MajorSubsystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorSubsystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            Win32VersionValue = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfImage = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfHeaders = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            CheckSum = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            Subsystem = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            DllCharacteristics = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            SizeOfStackReserve = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfStackCommit = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfHeapReserve = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfHeapCommit = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            LoaderFlags = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            // The count is stored but not used below. All sixteen directories, 128 bytes, are read
            // whatever its value, so a header declaring fewer entries still has the bytes after
            // its end consumed.
            NumberOfRvaAndSizes = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            DataDirectory_0.FromByteArray(arr, ref startIndex);
            DataDirectory_1.FromByteArray(arr, ref startIndex);
            DataDirectory_2.FromByteArray(arr, ref startIndex);
            DataDirectory_3.FromByteArray(arr, ref startIndex);
            DataDirectory_4.FromByteArray(arr, ref startIndex);
            DataDirectory_5.FromByteArray(arr, ref startIndex);
            DataDirectory_6.FromByteArray(arr, ref startIndex);
            DataDirectory_7.FromByteArray(arr, ref startIndex);
            DataDirectory_8.FromByteArray(arr, ref startIndex);
            DataDirectory_9.FromByteArray(arr, ref startIndex);
            DataDirectory_10.FromByteArray(arr, ref startIndex);
            DataDirectory_11.FromByteArray(arr, ref startIndex);
            DataDirectory_12.FromByteArray(arr, ref startIndex);
            DataDirectory_13.FromByteArray(arr, ref startIndex);
            DataDirectory_14.FromByteArray(arr, ref startIndex);
            DataDirectory_15.FromByteArray(arr, ref startIndex);
        }
    }

    /// <summary>
    /// The 64-bit optional header, 240 bytes when read: 112 bytes of scalar fields and 128 bytes of
    /// directories. ImageBase and the stack and heap sizes are 64-bit unsigned, and there is no
    /// BaseOfData.
    /// </summary>
    public struct IMAGE_OPTIONAL_HEADER64
    {
        public Int16 Magic;
        public byte MajorLinkerVersion;
        public byte MinorLinkerVersion;
        public Int32 SizeOfCode;
        public Int32 SizeOfInitializedData;
        public Int32 SizeOfUninitializedData;
        public Int32 AddressOfEntryPoint;
        public Int32 BaseOfCode;
        public UInt64 ImageBase;
        public Int32 SectionAlignment;
        public Int32 FileAlignment;
        public Int16 MajorOperatingSystemVersion;
        public Int16 MinorOperatingSystemVersion;
        public Int16 MajorImageVersion;
        public Int16 MinorImageVersion;
        public Int16 MajorSubsystemVersion;
        public Int16 MinorSubsystemVersion;
        public Int32 Win32VersionValue;
        public Int32 SizeOfImage;
        public Int32 SizeOfHeaders;
        public Int32 CheckSum;
        public Int16 Subsystem;
        public Int16 DllCharacteristics;
        public UInt64 SizeOfStackReserve;
        public UInt64 SizeOfStackCommit;
        public UInt64 SizeOfHeapReserve;
        public UInt64 SizeOfHeapCommit;
        public Int32 LoaderFlags;
        public Int32 NumberOfRvaAndSizes;
        public IMAGE_DATA_DIRECTORY DataDirectory_0;
        public IMAGE_DATA_DIRECTORY DataDirectory_1;
        public IMAGE_DATA_DIRECTORY DataDirectory_2;
        public IMAGE_DATA_DIRECTORY DataDirectory_3;
        public IMAGE_DATA_DIRECTORY DataDirectory_4;
        public IMAGE_DATA_DIRECTORY DataDirectory_5;
        public IMAGE_DATA_DIRECTORY DataDirectory_6;
        public IMAGE_DATA_DIRECTORY DataDirectory_7;
        public IMAGE_DATA_DIRECTORY DataDirectory_8;
        public IMAGE_DATA_DIRECTORY DataDirectory_9;
        public IMAGE_DATA_DIRECTORY DataDirectory_10;
        public IMAGE_DATA_DIRECTORY DataDirectory_11;
        public IMAGE_DATA_DIRECTORY DataDirectory_12;
        public IMAGE_DATA_DIRECTORY DataDirectory_13;
        public IMAGE_DATA_DIRECTORY DataDirectory_14;
        public IMAGE_DATA_DIRECTORY DataDirectory_15;


        /// <summary>
        /// Follows the same sequence as the 32-bit reader apart from the wider and missing fields.
        /// From startIndex 0, ImageBase occupies bytes 24 to 31, the directory table starts at 112
        /// and startIndex ends at 240.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            Magic = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MajorLinkerVersion = arr[startIndex];
            startIndex += 1;
            MinorLinkerVersion = arr[startIndex];
            startIndex += 1;
            SizeOfCode = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfInitializedData = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfUninitializedData = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            AddressOfEntryPoint = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            BaseOfCode = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            // These 8 bytes take the place of the 32-bit BaseOfData and ImageBase, so offsets
            // match the 32-bit header again from SectionAlignment. The four 8-byte stack and heap
            // sizes below push the directory table 16 bytes later.
            ImageBase = BitConverter.ToUInt64(arr, startIndex);
            startIndex += 8;
            SectionAlignment = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            FileAlignment = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            MajorOperatingSystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorOperatingSystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MajorImageVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorImageVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MajorSubsystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorSubsystemVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            Win32VersionValue = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfImage = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfHeaders = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            CheckSum = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            Subsystem = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            DllCharacteristics = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            SizeOfStackReserve = BitConverter.ToUInt64(arr, startIndex);
            startIndex += 8;
            SizeOfStackCommit = BitConverter.ToUInt64(arr, startIndex);
            startIndex += 8;
            SizeOfHeapReserve = BitConverter.ToUInt64(arr, startIndex);
            startIndex += 8;
            SizeOfHeapCommit = BitConverter.ToUInt64(arr, startIndex);
            startIndex += 8;
            LoaderFlags = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            NumberOfRvaAndSizes = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            DataDirectory_0.FromByteArray(arr, ref startIndex);
            DataDirectory_1.FromByteArray(arr, ref startIndex);
            DataDirectory_2.FromByteArray(arr, ref startIndex);
            DataDirectory_3.FromByteArray(arr, ref startIndex);
            DataDirectory_4.FromByteArray(arr, ref startIndex);
            DataDirectory_5.FromByteArray(arr, ref startIndex);
            DataDirectory_6.FromByteArray(arr, ref startIndex);
            DataDirectory_7.FromByteArray(arr, ref startIndex);
            DataDirectory_8.FromByteArray(arr, ref startIndex);
            DataDirectory_9.FromByteArray(arr, ref startIndex);
            DataDirectory_10.FromByteArray(arr, ref startIndex);
            DataDirectory_11.FromByteArray(arr, ref startIndex);
            DataDirectory_12.FromByteArray(arr, ref startIndex);
            DataDirectory_13.FromByteArray(arr, ref startIndex);
            DataDirectory_14.FromByteArray(arr, ref startIndex);
            DataDirectory_15.FromByteArray(arr, ref startIndex);
        }
    }

    /// <summary>
    /// The 20-byte COFF file header that follows the PE signature. Nothing in these structs uses
    /// NumberOfSections or SizeOfOptionalHeader. The optional header readers consume their own
    /// fixed size whatever SizeOfOptionalHeader says.
    /// </summary>
    public struct IMAGE_FILE_HEADER
    {
        public Int16 Machine;
        public Int16 NumberOfSections;
        public Int32 TimeDateStamp;
        public Int32 PointerToSymbolTable;
        public Int32 NumberOfSymbols;
        public Int16 SizeOfOptionalHeader;
        public Int16 Characteristics;

        /// <summary>
        /// Advances startIndex by 20. Machine and Characteristics are signed 16-bit, so flags with
        /// the top bit set read as negative values, and bit masks test them reliably where sign
        /// checks do not.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            Machine = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            NumberOfSections = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            TimeDateStamp = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            PointerToSymbolTable = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            NumberOfSymbols = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            SizeOfOptionalHeader = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            Characteristics = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
        }
    }
    /// <summary>
    /// The 64-bit NT headers: the 4-byte signature, the 20-byte file header and the 240-byte
    /// optional header, 264 bytes in all.
    /// </summary>
    public struct IMAGE_NT_HEADERS64
    {
        public Int32 Signature;
        public IMAGE_FILE_HEADER FileHeader;
        public IMAGE_OPTIONAL_HEADER64 OptionalHeader;

        /// <summary>
        /// Chains the three reads through one index. Starting at an e_lfanew of 128, the signature
        /// is bytes 128 to 131 and the file header 132 to 151. The optional header starts at 152,
        /// and startIndex ends at 392, where PE files place the section table. The signature is
        /// stored but never compared, so a wrong start position goes undetected here.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            Signature = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            FileHeader.FromByteArray(arr, ref startIndex);
            OptionalHeader.FromByteArray(arr, ref startIndex);
        }
    }
    /// <summary>
    /// The 32-bit counterpart, 248 bytes in all. Nothing here looks at the optional header's Magic
    /// ahead of time, so the caller must choose between this struct and the 64-bit one before
    /// calling FromByteArray.
    /// </summary>
    public struct IMAGE_NT_HEADERS32
    {
        public Int32 Signature;
        public IMAGE_FILE_HEADER FileHeader;
        public IMAGE_OPTIONAL_HEADER32 OptionalHeader;

        /// <summary>
        /// Identical to the 64-bit reader except for the optional header type. Starting from 128,
        /// the index ends at 128 + 248 = 376.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            Signature = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            FileHeader.FromByteArray(arr, ref startIndex);
            OptionalHeader.FromByteArray(arr, ref startIndex);
        }
    }

    /// <summary>
    /// The 40-byte export directory table. Name, like the three address fields, is a relative
    /// virtual address and is stored as read. Nothing here turns these addresses into positions in
    /// arr, so following them requires mapping through the sections of whatever bytes arr holds.
    /// </summary>
    public struct IMAGE_EXPORT_DIRECTORY
    {
        public Int32 Characteristics;
        public Int32 TimeDateStamp;
        public Int16 MajorVersion;
        public Int16 MinorVersion;
        public Int32 Name;
        /// <summary>
        /// The ordinal base: an export's ordinal is Base plus its index in the function address
        /// array, so with Base 1 the first entry is ordinal 1.
        /// </summary>
        public Int32 Base;
        public Int32 NumberOfFunctions;
        /// <summary>
        /// Can be smaller than NumberOfFunctions, since some exports are reachable by ordinal only.
        /// Neither count is bounds-checked.
        /// </summary>
        public Int32 NumberOfNames;
        public Int32 AddressOfFunctions;     // RVA from base of image
        public Int32 AddressOfNames;         // RVA from base of image
        public Int32 AddressOfNameOrdinals;  // RVA from base of image


        /// <summary>
        /// Reads seven 32-bit and two 16-bit values, advancing startIndex by 40. startIndex must
        /// already be an index into arr, not the RVA taken from the export data directory entry.
        /// </summary>
        public void FromByteArray(byte[] arr, ref int startIndex)
        {
            Characteristics = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            TimeDateStamp = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            MajorVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            MinorVersion = BitConverter.ToInt16(arr, startIndex);
            startIndex += 2;
            Name = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            Base = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            NumberOfFunctions = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            NumberOfNames = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            AddressOfFunctions = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            AddressOfNames = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
            AddressOfNameOrdinals = BitConverter.ToInt32(arr, startIndex);
            startIndex += 4;
        }
    }
}

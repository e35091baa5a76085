/*
 * Embedded COM interface for part of Excel's Worksheet object. Each member is reached by its
 * DispId, with strings marshaled as BSTR and objects as COM interfaces. A two-argument indexer
 * exposes Range, and other properties give the worksheet's cells, used range, shapes and comments.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("000208D8-0000-0000-C000-000000000046")]
    public interface _Worksheet
    {
        /// <summary>
        /// Name can be set as well as read, and the new value is passed in as a BSTR.
        /// </summary>
        [DispId(110)]
        string Name { [DispId(110), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(110), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(0x561)]
        Shapes Shapes { [DispId(0x561), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0xee)]
        Range Cells { [DispId(0xee), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// The Range indexer takes Cell1 and an optional Cell2, both marshaled as variants.
        /// </summary>
        [IndexerName("Range"), DispId(0xc5)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [MarshalAs(UnmanagedType.Struct), In, Optional] object Cell2] { [DispId(0xc5), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Only UsedRange carries LCIDConversion(0) here, so a locale id is passed with this call
        /// alone.
        /// </summary>
        [DispId(0x19c)]
        Range UsedRange { [DispId(0x19c), MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x59b)]
        bool DisplayPageBreaks { [DispId(0x59b), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [DispId(0x59b), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(0x23f)]
        Comments Comments { [DispId(0x23f), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}

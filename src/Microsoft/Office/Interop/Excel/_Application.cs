/*
 * Embedded COM interface for part of Excel's Application object. Each property is resolved by its
 * DispId, and InternalCall leaves the runtime to perform the COM call. LCIDConversion(0) makes the
 * runtime pass a locale id as the first unmanaged argument, and MarshalAs converts the results to
 * BSTR strings or COM interfaces.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with this Guid binds the interface to Excel's _Application, and TypeIdentifier
    /// makes it equivalent to that type across assemblies.
    /// </summary>
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Application
    {
        /// <summary>
        /// DispId 0 marks the default member, which is read as a BSTR string.
        /// </summary>
        [DispId(0)]
        string _Default { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x134)]
        Workbook ActiveWorkbook { [DispId(0x134), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x79e)]
        int Hwnd { [DispId(0x79e), MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// IndexerName turns the COM Range property into a C# indexer. Cell1 is required and Cell2
        /// is optional, and both are marshaled as variants.
        /// </summary>
        [IndexerName("Range"), DispId(0xc5)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Cell2] { [DispId(0xc5), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Getter and setter each repeat the DispId and LCID conversion, because the attributes on
        /// the property alone do not reach the accessors.
        /// </summary>
        [DispId(0x22e)]
        bool Visible { [DispId(0x22e), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [DispId(0x22e), MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] set; }

        [DispId(0x15b)]
        bool DisplayStatusBar { [DispId(0x15b), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [DispId(0x15b), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(0x17e)]
        bool ScreenUpdating { [DispId(0x17e), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [DispId(0x17e), MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] set; }

        /// <summary>
        /// Unlike the neighbouring flags, EnableEvents has no LCIDConversion, so no locale id is
        /// passed in this call.
        /// </summary>
        [DispId(0x4bc)]
        bool EnableEvents { [DispId(0x4bc), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [DispId(0x4bc), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(0x7ab)]
        RTD RTD { [DispId(0x7ab), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Selection returns IDispatch typed as object, because the selected item may be a range, a
        /// shape or another object.
        /// </summary>
        [DispId(0x93)]
        object Selection { [DispId(0x93), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(0x188)]
        string Version { [DispId(0x188), MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x23c)]
        Workbooks Workbooks { [DispId(0x23c), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x5a0)]
        WorksheetFunction WorksheetFunction { [DispId(0x5a0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Calculation is read and written through the XlCalculation enum, passing a locale id as
        /// the first argument.
        /// </summary>
        [DispId(0x13c)]
        XlCalculation Calculation { [DispId(0x13c), MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(0)] get; [param: In] [DispId(0x13c), LCIDConversion(0), MethodImpl(MethodImplOptions.InternalCall)] set; }
    }
}

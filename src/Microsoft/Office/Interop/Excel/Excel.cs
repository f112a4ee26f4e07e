// Excel's COM types, declared here as embedded interop types: the Excel export talks through
// them to an installed Excel, which is a host program and is not part of this build.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Excel's application object. new Application() creates it through the coclass below, which
    /// starts Excel. IDispatch-only: calls go by DispId, so each DispId must match Excel's while
    /// member order is free; the locale id goes with each call.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [CoClass(typeof(ApplicationClass))]
    [TypeIdentifier]
    public interface Application
    {
        // Properties

        [DispId(558)]
        bool Visible { [DispId(558), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(558), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(396)]
        XlWindowState WindowState { [DispId(396), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(396), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(572)]
        Workbooks Workbooks { [DispId(572), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Excel's application coclass. Type equivalence does not cover classes, so this one carries
    /// no TypeIdentifier; its Guid is the class id that creating it asks COM for.
    /// </summary>
    [ComImport]
    [Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    /// <summary>
    /// IDispatch-only: calls go by DispId, so each DispId must match Excel's while member order is
    /// free.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Workbook
    {
        // Properties

        /// <summary>
        /// The workbook's worksheets.
        /// </summary>
        [DispId(494)]
        Sheets Worksheets { [DispId(494), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// IDispatch-only: calls go by DispId, so each DispId must match Excel's while member order is
    /// free. Excel's Add returns a VARIANT holding the new sheet; bound by DispId, the result comes
    /// back as the worksheet interface.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000208D7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Sheets
    {
        // Methods

        /// <summary>
        /// With Before and After omitted, the new worksheet goes in front of the active sheet and
        /// becomes the active one.
        /// </summary>
        [DispId(181), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Worksheet Add(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Before,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object After,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Count,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);
    }

    /// <summary>
    /// Type-equivalence stubs. TypeIdentifier with this Guid makes them match Excel's types at
    /// runtime, and only members declared here can be called. Not marked IDispatch-only, so calls
    /// bind by vtable position and member order decides the slot used: Add is Excel's fourth
    /// Workbooks member, after Application, Creator and Parent, so _VtblGap1_3 skips those three
    /// slots. LCIDConversion(1) makes the marshaler supply the locale id as argument 1 of Add.
    /// </summary>
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("_Default")]
    [ComImport]
    public interface Workbooks : IEnumerable
    {
        // Application, Creator and Parent.
        void _VtblGap1_3();

        // Methods
        [MethodImpl(MethodImplOptions.InternalCall), LCIDConversion(1), DispId(181)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([In, MarshalAs(UnmanagedType.Struct), Optional] object Template);
    }

    /// <summary>
    /// Scope and name in TypeIdentifier make this equivalent to Excel's enum. Implicit values:
    /// xlSummaryAbove = 0, xlSummaryBelow = 1.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSummaryRow")]
    public enum XlSummaryRow
    {
        xlSummaryAbove,
        xlSummaryBelow
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlWBATemplate")]
    public enum XlWBATemplate
    {
        /// <summary>
        /// Excel's own constants. They must stay exactly as written, negative ones included.
        /// </summary>
        xlWBATChart = -4109,
        xlWBATExcel4IntlMacroSheet = 4,
        xlWBATExcel4MacroSheet = 3,
        xlWBATWorksheet = -4167
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlAutoFilterOperator")]
    public enum XlAutoFilterOperator
    {
        /// <summary>
        /// Excel's own constant; keep the value unchanged.
        /// </summary>
        xlAnd = 1
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlConsolidationFunction")]
    public enum XlConsolidationFunction
    {
        /// <summary>
        /// Excel's own constant; keep the value unchanged, negative as it is.
        /// </summary>
        xlSum = -4157
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlWindowState")]
    public enum XlWindowState
    {
        /// <summary>
        /// Excel's own constants; keep the values unchanged.
        /// </summary>
        xlMaximized = -4137,
        xlMinimized = -4140,
        xlNormal = -4143
    }

    /// <summary>
    /// IDispatch-only: calls go by DispId, so each DispId must match Excel's while member order is
    /// free. (Bound by vtable, these members would need gaps for the many members Excel declares
    /// before them.)
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _Worksheet
    {
        // Properties

        [DispId(110)]
        string Name { [DispId(110), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(110), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Every cell of the sheet. Index it as Cells[row, column], 1-based.
        /// </summary>
        [DispId(238)]
        Range Cells { [DispId(238), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(241)]
        Range Columns { [DispId(241), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(102)]
        Outline Outline { [DispId(102), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Exposed to COM as Range. Cell2 is optional: ws["A1"] or ws["A1", "C3"].
        /// </summary>
        [IndexerName("Range")]
        [DispId(197)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Cell2] { [DispId(197), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// IDispatch-only: calls go by DispId, so each DispId must match Excel's while member order is
    /// free.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range : IEnumerable
    {
        // Properties

        [IndexerName("_Default")]
        [DispId(0)]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
        {
            // Default member (DispId 0). range[row, column] addresses a cell relative to this
            // range, 1-based.
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.Struct)] get;
            [DispId(0), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)][param: In, Optional, MarshalAs(UnmanagedType.Struct)] set;
        }

        /// <summary>
        /// Reads and writes without currency or date conversion. A multi-cell range takes a
        /// two-dimensional object array.
        /// </summary>
        [DispId(1388)]
        object Value2 { [DispId(1388), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.Struct)] get; [DispId(1388), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)][param: In, MarshalAs(UnmanagedType.Struct)] set; }

        // Methods
        [DispId(237), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object AutoFit();

        /// <summary>
        /// Merges the range into one cell; with Across true, each row is merged on its own.
        /// </summary>
        [DispId(564), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        void Merge([In, Optional, MarshalAs(UnmanagedType.Struct)] object Across);

        /// <summary>
        /// Operator defaults to xlAnd. With every argument omitted, Excel toggles the filter
        /// drop-downs on the range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(793)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object AutoFilter(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Field,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Criteria1,
            [In, Optional, DefaultParameterValue(XlAutoFilterOperator.xlAnd)] XlAutoFilterOperator Operator,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Criteria2,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object VisibleDropDown);

        /// <summary>
        /// GroupBy is a 1-based field offset and TotalList an array of 1-based offsets. Summary
        /// rows go below the data unless told otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(882)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object Subtotal(
            [In] int GroupBy,
            [In] XlConsolidationFunction Function,
            [In, MarshalAs(UnmanagedType.Struct)] object TotalList,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Replace,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object PageBreaks,
            [In] XlSummaryRow SummaryBelowData = XlSummaryRow.xlSummaryBelow);
    }

    /// <summary>
    /// The interface a worksheet is used through. It shares _Worksheet's Guid, and its members
    /// are _Worksheet's.
    /// </summary>
    [ComImport]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Worksheet : _Worksheet
    {
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000208AB-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Outline
    {
        /// <summary>
        /// Sets how many outline levels to show. An omitted or zero argument leaves that axis
        /// untouched.
        /// </summary>
        [DispId(960), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object ShowLevels(
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object RowLevels,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnLevels);
    }
}

/// <summary>
/// worksheet.Range[Cell1, Cell2]: C# reads that as a named indexed property, which only a compiled
/// interop assembly can declare. The Range member above is declared as _Worksheet's indexer
/// (exposed to COM as Range, DispId 197); this extension property gives it its usual form. It is
/// in the global namespace so that code naming the Excel types in full, without a using, finds it.
/// </summary>
public static class ExcelWorksheetRangeExtensions
{
    extension(Microsoft.Office.Interop.Excel._Worksheet worksheet)
    {
        public ExcelWorksheetRange Range
        {
            get { return new ExcelWorksheetRange(worksheet); }
        }
    }
}

/// <summary>
/// What worksheet.Range gives: indexing it calls the worksheet's Range member.
/// </summary>
public struct ExcelWorksheetRange
{
    private readonly Microsoft.Office.Interop.Excel._Worksheet worksheet;

    internal ExcelWorksheetRange(Microsoft.Office.Interop.Excel._Worksheet worksheet)
    {
        this.worksheet = worksheet;
    }

    public Microsoft.Office.Interop.Excel.Range this[object Cell1, object Cell2]
    {
        get { return worksheet[Cell1, Cell2]; }
    }
}

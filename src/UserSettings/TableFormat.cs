using System;
using System.Collections.Generic;
using VelneDex.Charts;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.UserSettings
{
  class TableFormat
  {
    private TableObj m_TableObj;
    private List<PxSym> _symbols;
    private bool        _isHorizontal;
    private bool        _isQuotes;
    private int         _descriptionIx;

    /// <summary>
    /// A wide sample date used to size date columns for their widest likely content.
    /// </summary>
    static readonly DateTime _longDateTime = DateTime.Parse("2044/12/24 23:44");

    /// <summary>
    /// Only the five listed table types set _symbols; any other type leaves it null.
    /// </summary>
    public TableFormat(TableObj tableObj)
    {
      m_TableObj = tableObj;
      _isHorizontal = tableObj.IsHorz();
      _descriptionIx = tableObj.m_nDesc;
      if (tableObj.GetType() == typeof(TableQuote))
      {
        _symbols = ((TableQuote)tableObj).m_data.m_Syms;
        _isQuotes = true;
      }
      else if (tableObj.GetType() == typeof(TableHistory))
      {
        _symbols = ((TableHistory) tableObj).m_data.m_Syms;
        _isQuotes = false;
      }
      else if (tableObj.GetType() == typeof(ChartTable))
      {
        _symbols = ((ChartTable)tableObj).m_data.m_Syms;
        _isQuotes = false;
      }
      else if (tableObj.GetType() == typeof(TableFwdCurve))
      {
        _symbols = ((TableFwdCurve)tableObj).m_data.m_Syms;
        _isQuotes = false;
      }
      else if (tableObj.GetType() == typeof(Fuel.FuelTable))
      {
        _symbols = ((Fuel.FuelTable)tableObj).m_data.m_Syms;
        _isQuotes = true;
      }
    }

    /// <summary>
    /// Columns are reset to the minimum first so fitting only grows them; heights come last because
    /// wrapped height depends on final widths.
    /// </summary>
    public void Adjust()
    {
      Excel.Range wholeTable = m_TableObj.GetCells(0, 0, -1, -1);
      //  make all columns the same size
      wholeTable.EntireColumn.ColumnWidth = UserPrefs.MinimumColumnWidth;
      //  expand columns to fit the data
      AdjustWidths();
      //  now adjust heights of rows to wrap text
      AdjustHeights();
    }

    protected void AdjustHeights()
    {
      // A description index of zero or less means the table has no description row.
      if (!UserPrefs.WrapDescription || _descriptionIx<=0)
        return;

      //  Put the full descriptions in place, fit the row heights
      //  and keep them fixed.
      //  Save working formula
      Excel.Range descriptions = m_TableObj.GetCells(1, 0, 1, -1);
      // Descriptions are normally formulas; they are replaced with literal full text so AutoFit
      // sizes for it, then put back.
      object savedFormula = descriptions.Formula;
      int index = 1;
      foreach (var ps in _symbols)
      {
        string sDescription = ps.sDescription;
        if (!string.IsNullOrEmpty(ps.sCnvrtText))
          sDescription += " (" + ps.sCnvrtText + ")";
        if (!string.IsNullOrEmpty(ps.sUnitText))
          sDescription += " (" + ps.sUnitText + ")";
        m_TableObj.GetCell(1, index).Value = sDescription;
        // Each symbol takes one column per field, and at least one, so the next description lands
        // on that symbol's first column.
        index += ps.m_Fields.Count==0 ? 1 : ps.m_Fields.Count;
      }
      descriptions.Rows.AutoFit();
      foreach (Excel.Range row in descriptions.Rows)
      {
        // Assigning the fitted height back fixes it, so it stays put when the shorter formula
        // results return.
        row.RowHeight = row.RowHeight;
      }

      //  restore working formula
      descriptions.Formula = savedFormula;
    }
    protected void AdjustWidths()
    {
      Excel.Range cells;
      if (_isQuotes)
      {
        if (_isHorizontal)
        {
          //  descriptions
          cells=m_TableObj.GetCells(_descriptionIx + 1, 0, -1, 0);
          cells.EntireColumn.AutoFit();
          ColumnFit(m_TableObj.GetCells(0,0,0,-1));
        }
        else
        {
          //  descriptions
          cells = m_TableObj.GetCells(0, 0, 0, -1);
          cells.EntireColumn.AutoFit();
          if (_descriptionIx>0)
            m_TableObj.GetCells(1, 0, 1, -1).ColumnWidth = UserPrefs.MinimumDescriptionWidth;
          ColumnFit(m_TableObj.GetCells(_descriptionIx + 1, 0, -1, 0));
        }
      }
      else
      {
        // Data cells are filled with the wide date, fitted, then restored, so columns are wide
        // enough to avoid cell is too narrow KeyIn failure.
        cells = m_TableObj.GetCells(_descriptionIx + 2, 0, -1, 0);
        //  save working formula, set far future value for width, then restore
        //  So that columns are wide enough to avoid cell is too narrow KeyIn failure
        object savedFormula = cells.Formula;
        cells.Value = _longDateTime;
        cells.EntireColumn.AutoFit();
        cells.Formula = savedFormula;

        if (_isHorizontal)
        {
          //  descriptions
          ColumnFit(m_TableObj.GetCells(_descriptionIx + 1, 0, _descriptionIx+1, -1));
        }
        else
        {
          //  descriptions
          m_TableObj.GetCells(0, 0, 0, -1).EntireColumn.AutoFit();
          m_TableObj.GetCells(_descriptionIx+1, 0, _descriptionIx+1, -1).EntireColumn.AutoFit();
          if (_descriptionIx > 0)
          {
            int maxWidth = UserPrefs.MinimumDescriptionWidth;
            foreach (var sym in _symbols)
            {
              int fields = sym.FieldCnt();
              // A description spanning several fields shares their width; e.g. 60 characters over
              // 3 fields needs 20 per column.
              int len = sym.sDescription.Length/fields;
              if (fields==1 || len <= maxWidth) continue;
              maxWidth = len;
            }
            m_TableObj.GetCells(1, 0, 1, -1).ColumnWidth = maxWidth;
          }
        }
      }
    }
    /// <summary>
    /// Fitting can shrink a column, so each keeps the larger of its earlier width and the fitted
    /// width.
    /// </summary>
    protected void ColumnFit(Excel.Range cells)
    {
      //  Excel AutoFit doesn't always work for infOnly data. Sometimes fits too well.
      //  Use max of previous column width and fitted width.
      foreach (Excel.Range column in cells)
      {
        double width = column.ColumnWidth;
        column.Columns.AutoFit();
        column.ColumnWidth = Math.Max(width, column.ColumnWidth);
      }
    }
  }
}

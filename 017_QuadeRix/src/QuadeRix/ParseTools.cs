/*
 * Keeps a list of cell ranges for one worksheet and answers geometric questions about them. It can
 * tell whether a range intersects, contains or only partly overlaps the stored ranges. It can grow
 * a range to the bounding box of every stored range it touches, and cut a range into pieces along
 * stored ranges or into the cells they leave uncovered. All bounds are inclusive. The status field
 * stretches a range to every row (1), every column (2) or the whole sheet (3) using live sheet
 * counts, but bounds checks compare against row and column counts cached at construction and by
 * Refresh, so Refresh should follow any change in sheet size.
 */
namespace QuadeRix {
  using System.Collections;

  internal sealed class ParseTools {
    /// <summary>
    /// Stored ranges in insertion order; every query walks this list from the start, so results
    /// that depend on order follow the order of Add calls.
    /// </summary>
    private ElementList ranges;
    private Worksheet sheet;
    private int columnCount;
    /// <summary>
    /// Only its Count is used here, as the cached row count that Expand and Validate check lastRow
    /// against; columnCount is its column counterpart.
    /// </summary>
    private MacData.MacState rows;

    // The worksheet calls the members below by these names.
    public void AddRange(CellRange range) { Add(range); }
    public void RemoveRange(CellRange range) { Remove(range); }
    public void RefreshRanges() { Refresh(); }
    public int RangeCount() { return GetCount(); }
    public ElementList FindContainedRanges(CellRange range) { return FindContained(range); }
    public void ExpandRange(CellRange range, CellRange p) { Expand(range, p); }
    public void ExtendRange(CellRange range) { Extend(range); }
    public CellRange RangeAt(int index) { return GetAt(index); }
    public static bool ContainsRange(CellRange outer, CellRange inner) { return Contains(outer, inner); }
    public bool OverlapsPartly(CellRange range) { return HasPartialOverlap(range); }
    public ElementList SplitRowsOf(CellRange range) { return SplitRows(range); }
    public ElementList SplitColumnsOf(CellRange range) { return SplitColumns(range); }
    public ElementList UncoveredPartsOf(CellRange range) { return GetUncoveredParts(range); }

    /// <summary>
    /// The sheet's row and column counts are read once here and then only again in Refresh, so the
    /// worksheet must be non-null and already sized.
    /// </summary>
    public ParseTools(Worksheet worksheet) {
      rows = new MacData.MacState();
      ranges = new ElementList();
      sheet = null;
      int d = 0;
      rows.Count = d;
      columnCount = 0;
      sheet = worksheet;
      int rowCount = sheet.RowCount();
      rows.Count = rowCount;
      columnCount = sheet.ColumnCount();
    }

    /// <summary>
    /// No bounds, duplicate or overlap check happens on add; Validate runs only through Extend.
    /// </summary>
    public void Add(CellRange range) {
      SessionHandler.CollectState<ArrayList, object>(ranges, range, 771, 870);
    }

    public void Remove(CellRange range) {
      ranges.RemoveItem(range);
    }

    /// <summary>
    /// Stored ranges with status 1, 2 or 3 are stretched again to the sheet's current size, and
    /// status 0 ranges are left as they are. The counts are cached afterwards so that later Expand
    /// and Extend checks use the new size.
    /// </summary>
    public void Refresh() {
      for (int i = 0; i < ranges.GetCount(); i++) {
        CellRange range = (CellRange) ranges.GetItem(i);
        NormalizeRange(range);
      }
      rows.Count = sheet.RowCount();
      columnCount = sheet.ColumnCount();
    }

    public int GetCount() {
      int i = ranges.GetCount();
      return i;
    }

    /// <summary>
    /// Because Contains is inclusive, a stored range equal to the argument is returned too; the
    /// list keeps stored order.
    /// </summary>
    public ElementList FindContained(CellRange range) {
      ElementList temp = new ElementList();
      for (int i = 0; i < ranges.GetCount(); i++) {
        CellRange o = (CellRange) ranges.GetAt(i);
        if (Contains(range, o)) SessionHandler.CollectState<ArrayList, object>(temp, o, 793, 892);
      }
      return temp;
    }

    /// <summary>
    /// Writes the result into p and leaves the stored list unchanged, but the argument itself is
    /// widened in place for status 2 or 1. Status 3 is not widened here, unlike in NormalizeRange.
    /// Both checks run before p is touched, so on an exception p keeps its old values.
    /// </summary>
    public void Expand(CellRange range, CellRange p) {
      if (range.status == 2) {
        range.firstColumn = 0; range.lastColumn = sheet.ColumnCount() - 1;
      } else if (range.status == 1) {
        range.firstRow = 0; range.lastRow = sheet.RowCount() - 1;
      }
      // Widening uses live sheet counts, but the check uses cached ones: if the sheet grew from 10
      // to 12 columns without Refresh, a status 2 range gets lastColumn 11, which is not below 10,
      // and error 510 is thrown.
      if (range.lastColumn >= columnCount || range.firstColumn < 0) {
        throw new ConnectionException(510, "Column is out of range.");
      }
      if (range.lastRow >= rows.Count || range.firstRow < 0) {
        throw new ConnectionException(511, "Row is out of range.");
      }
      p.firstRow = range.firstRow; p.firstColumn = range.firstColumn;
      p.lastRow = range.lastRow; p.lastColumn = range.lastColumn;
      p.status = range.status;
      // Growth happens only for status 0, in one pass: each intersecting stored range enlarges p
      // to the common bounding box and hands over its status, so the last intersecting range
      // decides the status, and a stored range that only meets the grown area is picked up only if
      // it comes later in the list.
      if (p.status == 0) {
        for (int i = 0; i < ranges.GetCount(); i++) {
          CellRange a = (CellRange) ranges.GetAt(i);
          if (Intersects(p, a)) {
            if (p.firstRow > a.firstRow) p.firstRow = a.firstRow;
            if (p.firstColumn > a.firstColumn) p.firstColumn = a.firstColumn;
            if (p.lastRow < a.lastRow) p.lastRow = a.lastRow;
            if (p.lastColumn < a.lastColumn) p.lastColumn = a.lastColumn;
            p.status = a.status;
          }
        }
      }
    }

    /// <summary>
    /// Changes the argument in place; Validate may first stretch it by status or throw 510 or 511.
    /// Example: rows 2-4, column 1 meeting a stored range of rows 3-6, columns 0-2 becomes rows
    /// 2-6, columns 0-2.
    /// </summary>
    public void Extend(CellRange range) {
      Validate(range);
      for (int i = 0; i < ranges.GetCount(); i++) {
        CellRange p = (CellRange) ranges.GetAt(i);
        if (Intersects(range, p)) {
          if (range.firstRow > p.firstRow) range.firstRow = p.firstRow;
          if (range.firstColumn > p.firstColumn) range.firstColumn = p.firstColumn;
          if (range.lastRow < p.lastRow) range.lastRow = p.lastRow;
          if (range.lastColumn < p.lastColumn) range.lastColumn = p.lastColumn;
          // An unset status takes the stored one; a row-wide status meeting a column-wide one (1
          // with 2, or 2 with 1) becomes 3, and any other pair keeps the current status.
          if (range.status == 0) {
            range.status = p.status;
          } else if ((range.status == 1 && p.status == 2) ||
              (range.status == 2 && p.status == 1)) {
            range.status = 3;
          }
        }
      }
    }

    public CellRange GetAt(int index) {
      CellRange o = (CellRange) ranges.GetAt(index);
      return o;
    }

    /// <summary>
    /// Edges count as touching: rows 0-2 and 2-5 intersect, rows 0-2 and 3-5 do not.
    /// </summary>
    public static bool Intersects(CellRange first, CellRange second) {
      bool l = (first.lastRow >= second.firstRow) && (first.lastColumn >= second.firstColumn) &&
          (first.firstRow <= second.lastRow) && (first.firstColumn <= second.lastColumn);
      return l;
    }

    /// <summary>
    /// Inclusive on all sides, so every range contains itself.
    /// </summary>
    public static bool Contains(CellRange outer, CellRange inner) {
      bool l = (inner.firstRow >= outer.firstRow) && (inner.firstColumn >= outer.firstColumn) &&
          (inner.lastRow <= outer.lastRow) && (inner.lastColumn <= outer.lastColumn);
      return l;
    }

    /// <summary>
    /// True when a stored range meets the argument without lying inside it; a stored range that
    /// encloses the whole argument counts as partial too. An empty list gives false.
    /// </summary>
    public bool HasPartialOverlap(CellRange range) {
      for (int i = 0; i < ranges.GetCount(); i++) {
        CellRange o = (CellRange) ranges.GetItem(i);
        if (Contains(range, o)) {
          continue;
        }
        if (Intersects(range, o)) return true;
      }
      return false;
    }

    /// <summary>
    /// Gathers stored ranges that meet the argument but are not inside it, then cuts the argument
    /// by each of them in turn with SplitByRow; with none gathered, the only piece is the argument
    /// itself.
    /// </summary>
    public ElementList SplitRows(CellRange range) {
      ElementList one = new ElementList();
      ElementList result = new ElementList();
      for (int i = 0; i < ranges.GetCount(); i++) {
        CellRange o = (CellRange) ranges.GetAt(i);
        if (Contains(range, o)) {
          continue;
        }
        if (Intersects(range, o)) SessionHandler.CollectState<ArrayList, object>(result, o, 319, 346);
      }
      SessionHandler.CollectState<ArrayList, object>(one, range, 596, 561);
      // Each cutting range is applied to every piece made so far; pieces it does not meet pass
      // through unchanged, so the piece count can only grow.
      for (int i = 0; i < result.GetCount(); i++) {
        CellRange r = (CellRange) result.GetItem(i);
        ElementList tmp = new ElementList();
        for (int j = 0; j < one.GetCount(); j++) {
          CellRange part = (CellRange) one.GetItem(j);
          ElementList pp = SplitByRow(part, r);
          tmp.AddRange(pp);
        }
        one = tmp;
      }
      return one;
    }

    public ElementList SplitColumns(CellRange range) {
      ElementList one = new ElementList();
      ElementList result = new ElementList();
      for (int i = 0; i < ranges.GetCount(); i++) {
        CellRange o = (CellRange) ranges.GetAt(i);
        if (Contains(range, o)) {
          continue;
        }
        if (Intersects(range, o)) SessionHandler.CollectState<ArrayList, object>(result, o, 363, 270);
      }
      SessionHandler.CollectState<ArrayList, object>(one, range, 612, 513);
      for (int i = 0; i < result.GetCount(); i++) {
        CellRange r = (CellRange) result.GetItem(i);
        ElementList tmp = new ElementList();
        for (int j = 0; j < one.GetCount(); j++) {
          CellRange part = (CellRange) one.GetItem(j);
          ElementList arr = SplitByColumn(part, r);
          tmp.AddRange(arr);
        }
        one = tmp;
      }
      return one;
    }

    /// <summary>
    /// Example: range rows 0-9, columns 0-9 cut by p rows 3-5, columns 2-4 gives rows 0-2 columns
    /// 0-9, rows 6-9 columns 0-9, and rows 3-5 columns 2-4.
    /// </summary>
    private ElementList SplitByRow(CellRange range, CellRange p) {
      ElementList dlc = new ElementList();
      if (!Intersects(range, p)) {
        SessionHandler.CollectState<ArrayList, object>(dlc, range, 936, 973);
        return dlc;
      }
      if (p.firstRow > range.firstRow) {
        CellRange one = new CellRange(range.firstRow, range.firstColumn, p.firstRow - 1, range.lastColumn);
        SessionHandler.CollectState<ArrayList, object>(dlc, one, 1016, 925);
      }
      if (p.lastRow < range.lastRow) {
        CellRange last = new CellRange(p.lastRow + 1, range.firstColumn, range.lastRow, range.lastColumn);
        SessionHandler.CollectState<ArrayList, object>(dlc, last, 396, 489);
      }
      // The middle piece spans all of p's rows, not clipped to the range, while its columns are
      // the overlap of both column spans.
      CellRange match = new CellRange(p.firstRow,
          range.firstColumn > p.firstColumn ? range.firstColumn : p.firstColumn,
          p.lastRow,
          range.lastColumn < p.lastColumn ? range.lastColumn : p.lastColumn);
      dlc.Add(match);
      return dlc;
    }

    /// <summary>
    /// Mirror of SplitByRow across columns: left and right strips keep the full row span, and the
    /// middle piece spans all of p's columns with rows clipped to the overlap.
    /// </summary>
    private ElementList SplitByColumn(CellRange range, CellRange p) {
      ElementList dlc = new ElementList();
      if (!Intersects(range, p)) {
        SessionHandler.CollectState<ArrayList, object>(dlc, range, 573, 600);
        return dlc;
      }
      if (p.firstColumn > range.firstColumn) {
        CellRange one = new CellRange(range.firstRow, range.firstColumn, range.lastRow, p.firstColumn - 1);
        SessionHandler.CollectState<ArrayList, object>(dlc, one, 302, 331);
      }
      if (p.lastColumn < range.lastColumn) {
        CellRange last = new CellRange(range.firstRow, p.lastColumn + 1, range.lastRow, range.lastColumn);
        SessionHandler.CollectState<ArrayList, object>(dlc, last, 916, 1009);
      }

      CellRange match = new CellRange(range.firstRow > p.firstRow ? range.firstRow : p.firstRow, p.firstColumn,
          range.lastRow < p.lastRow ? range.lastRow : p.lastRow, p.lastColumn);
      dlc.Add(match);
      return dlc;
    }

    /// <summary>
    /// Cuts the argument into grid cells along its own edges and the edges of every stored range
    /// inside it, then drops cells lying inside any such stored range. With none inside, the
    /// argument alone is the result.
    /// </summary>
    public ElementList GetUncoveredParts(CellRange range) {
      ElementList dlc = new ElementList();
      ElementList contained = FindContained(range);
      if (contained.GetCount() == 0) {
        SessionHandler.CollectState<ArrayList, object>(dlc, range, 160, 197);
        return dlc;
      }
      // Every contained range lies within the argument, so containing it means equal to it; then
      // nothing is uncovered. Only the first contained range is tested.
      if (Contains((CellRange) contained.GetItem(0), range)) {
        return dlc;
      }
      ElementList rowBounds = new ElementList();
      ElementList columnBounds = new ElementList();
      // Each cell spans from one bound up to one less than the next bound. The end bounds are one
      // past lastRow and lastColumn, so the final row and column of the range fall inside the last
      // cells.
      SessionHandler.CollectState<ArrayList, object>(rowBounds, range.firstRow, 482, 391);
      SessionHandler.CollectState<ArrayList, object>(rowBounds, range.lastRow + 1, 468, 433);
      SessionHandler.CollectState<ArrayList, object>(columnBounds, range.firstColumn, 669, 760);
      SessionHandler.CollectState<ArrayList, object>(columnBounds, range.lastColumn + 1, 640, 741);
      // Each edge is added once, so equal bounds do not create zero-height or zero-width cells.
      for (int i = 0; i < contained.GetCount(); i++) {
        CellRange p = (CellRange) contained.GetItem(i);
        if (!NameTextHolder.ContainsValue<object, ArrayList>(rowBounds, p.firstRow, 'Ǵ', 503)) {
          SessionHandler.CollectState<ArrayList, object>(rowBounds, p.firstRow, 537, 636);
        }
        if (!NameTextHolder.ContainsValue<object, ArrayList>(rowBounds, p.lastRow + 1, 'ǌ', 463)) {
          SessionHandler.CollectState<ArrayList, object>(rowBounds, p.lastRow + 1, 1012, 913);
        }
        if (!NameTextHolder.ContainsValue<object, ArrayList>(columnBounds, p.firstColumn, 'ʑ', 658)) {
          SessionHandler.CollectState<ArrayList, object>(columnBounds, p.firstColumn, 103, 2);
        }
        if (!NameTextHolder.ContainsValue<object, ArrayList>(columnBounds, p.lastColumn + 1, 'ý', 254)) {
          SessionHandler.CollectState<ArrayList, object>(columnBounds, p.lastColumn + 1, 520, 621);
        }
      }
      // Sorting is needed because neighbouring bounds form the cells below; unsorted pairs would
      // give cells with last before first.
      SortAscending(rowBounds);
      SortAscending(columnBounds);
      // Example: range rows 0-3, columns 0-3 with rows 1-2, columns 1-2 inside gives row and
      // column bounds 0, 1, 3, 4, hence 9 cells; the centre cell is removed, and 8 are returned.
      for (int v = 0; v < columnBounds.GetCount() - 1; v++) {
        for (int h = 0; h < rowBounds.GetCount() - 1; h++) {
          CellRange ret = new CellRange(0, 0, 0, 0);
          ret.firstColumn = (int) columnBounds.GetItem(v);
          ret.lastColumn = (int) columnBounds.GetItem(v + 1) - 1;
          ret.firstRow = (int) rowBounds.GetItem(h);
          ret.lastRow = (int) rowBounds.GetItem(h + 1) - 1;
          SessionHandler.CollectState<ArrayList, object>(dlc, ret, 580, 545);
        }
      }
      // After a removal v is stepped back so the next cell, now at index v, is not skipped.
      for (int v = 0; v < dlc.GetCount(); v++) {
        for (int h = 0; h < contained.GetCount(); h++) {
          CellRange p = (CellRange) contained.GetItem(h);
          if (Contains(p, (CellRange) dlc.GetItem(v))) {
            dlc.RemoveAtIndex(v);
            v--;
            break;
          }
        }
      }
      return dlc;
    }

    /// <summary>
    /// Stretches by status using live sheet counts: 2 spans every column, 1 every row, 3 the whole
    /// sheet; 0 and any other value leave the range unchanged.
    /// </summary>
    private void NormalizeRange(CellRange range) {
      if (range.status == 0) {
      } else if (range.status == 2) {
        range.firstColumn = 0;
        range.lastColumn = sheet.ColumnCount() - 1;
      } else if (range.status == 1) {
        range.firstRow = 0;
        range.lastRow = sheet.RowCount() - 1;
      } else if (range.status == 3) {
        range.firstRow = range.firstColumn = 0;
        range.lastColumn = sheet.ColumnCount() - 1;
        range.lastRow = sheet.RowCount() - 1;
      }
    }

    /// <summary>
    /// Normalizes in place first, then throws 510 for columns or 511 for rows when a bound is
    /// negative or not below the cached count.
    /// </summary>
    private void Validate(CellRange range) {
      NormalizeRange(range);
      if (range.lastColumn >= columnCount || range.firstColumn < 0) {
        throw new ConnectionException(510, "Column is out of range.");
      }
      if (range.lastRow >= rows.Count || range.firstRow < 0) {
        throw new ConnectionException(511, "Row is out of range.");
      }
    }

    /// <summary>
    /// Adjacent-swap sort of int bounds: each pass walks from the end down to position a, moving
    /// smaller values forward, and stops early after a pass with no swaps. Example: 4, 0, 1 becomes
    /// 0, 4, 1 and then 0, 1, 4. Every item must be a boxed int, or the cast throws.
    /// </summary>
    private void SortAscending(ElementList m) {
      if (m == null || m.GetCount() <= 1)
        return;
      int last = m.GetCount() - 1;
      bool swapped = false;
      for (int a = 0; a < last; a++) {
        swapped = false;
        for (int i = last; i > a; i--) {
          int p = (int) m.GetItem(i);
          int o = (int) m.GetItem(i - 1);
          if (p < o) {
            int d = (int) m.GetItem(i);
            m.RemoveAtIndex(i);
            m.InsertItem(d, i - 1);
            swapped = true;
          }
        }
        if (!swapped) break;
      }
    }

    internal sealed class ParseState {
      internal TextBuffer3 o;

      internal ParseState() {
      }
    }
  }
}

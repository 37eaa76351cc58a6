/*
 * Holds the numbers behind a cell layout: visible child count, cell size, rows and columns. After
 * construction they cannot change.
 */
using Xamarin.Forms;

namespace ObreRel.ViewCells
{
    struct LayoutData
    {
        public int VisibleChildCount { get; private set; }

        public Size CellSize { get; private set; }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        /// <summary>
        /// The call to this() zeroes every auto-property's backing field before the struct
        /// constructor assigns them.
        /// </summary>
        public LayoutData(int visibleChildCount, Size cellSize, int rows, int columns) : this()
        {
            VisibleChildCount = visibleChildCount;
            CellSize = cellSize;
            Rows = rows;
            Columns = columns;
        }
    }
}

/*
 * Reports a table row view's visibility and mouse state: a hidden flag, an identifier string,
 * whether the mouse is inside, a hover state and the row index. The parameterless constructor sets
 * only Hidden, explicitly to false. The other constructor assigns every field.
 */
using System;
using AppKit;
namespace GarroVik
{
    public class RowViewHiddenEventArg : EventArgs
    {
        bool hidden;
        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }
        string identify;
        public string Identify
        {
            get { return identify; }
            set { identify = value; }
        }
        TableRowMouseHoverEnum mouseHoverState;
        public TableRowMouseHoverEnum MouseHoverState
        {
            get { return mouseHoverState; }
            set { mouseHoverState = value; }
        }
        bool isMouseIn;
        public bool IsMouseIn
        {
            get { return isMouseIn; }
            set { isMouseIn = value; }
        }
        int _row;
        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }
        public RowViewHiddenEventArg()
        {
            Hidden = false;
        }
        /// <summary>
        /// The parameter order puts the hover state before the row; each argument still goes to its
        /// own property, so swapping two positional int-like arguments would not be caught unless
        /// their types differ.
        /// </summary>
        public RowViewHiddenEventArg(bool hidden, string identify, bool isMouseIn, TableRowMouseHoverEnum mouseHoverState, int row )
        {
            Hidden = hidden;
            Identify = identify;
            IsMouseIn = isMouseIn;
            Row = row;
            MouseHoverState = mouseHoverState;
        }
    }
}

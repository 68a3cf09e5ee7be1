/*
 * Holds two event-argument types whose values are set only in their constructors. The first
 * carries the index of the current selection. The second carries the original index and the new
 * index of a swap.
 */
using System;

namespace ThumbnailStripControl
{
    public sealed class ThumbnailSelectionChangedEventArgs : EventArgs
    {
        // PUBLIC CONSTRUCTORS

        public ThumbnailSelectionChangedEventArgs(int currentSelectionIndex)
        {
            CurrentSelectionIndex = currentSelectionIndex;
        }

        // PUBLIC PROPERTIES

        public int CurrentSelectionIndex { get; private set; }
    }

    public sealed class ThumbnailsSwappedEventArgs : EventArgs
    {
        // PUBLIC CONSTRUCTORS

        public ThumbnailsSwappedEventArgs(int originalIndex, int newIndex)
        {
            NewIndex      = newIndex;
            OriginalIndex = originalIndex;
        }

        // PUBLIC PROPERTIES

        public int OriginalIndex { get; private set; }

        public int NewIndex { get; private set; }
    }
}

/*
 * Swaps the mouse cursor for the lifetime of a using block, handling nesting through a static
 * stack shared by all instances. Instances must be disposed in reverse order of creation.
 * Disposing the last one restores null, which clears the override.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public class OverrideCursor : IDisposable
    {
        private static readonly Stack<Cursor> stack = new Stack<Cursor>();

        public OverrideCursor(Cursor changeToCursor)
        {
            stack.Push(changeToCursor);
            if (!ReferenceEquals(Mouse.OverrideCursor, changeToCursor))
                Mouse.OverrideCursor = changeToCursor;
        }

        #region IDisposable Members

        public void Dispose()
        {
            stack.Pop();
            var restore = stack.Count > 0
                              ? stack.Peek()
                              : null;

            if (!ReferenceEquals(restore, Mouse.OverrideCursor))
                Mouse.OverrideCursor = restore;
        }

        #endregion
    }
}

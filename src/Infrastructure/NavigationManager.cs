/*
 * Provides keyboard navigation between the list, grid and tab panes of a window. Controls opt in
 * through the Pane attached property, whose text gives a row, a column and optionally a key. Each
 * such control is wrapped in an INavigationProxy, enters the static row table when loaded and
 * leaves it when unloaded. Initialize hooks KeyUp on a root element: Tab and Shift+Tab cycle panes
 * in row-then-column order, arrows or L/J/K/I act on the current pane's selection, and a
 * registered key jumps straight to its pane. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HibernatingRhinos.Profiler.Client.Controls;
using ICSharpCode.AvalonEdit;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public static class NavigationManager
    {
        public static readonly DependencyProperty PaneProperty =
            DependencyProperty.RegisterAttached("Pane", typeof(string), typeof(NavigationManager),
                                                new PropertyMetadata(PaneChanged));

        /// <summary>
        /// Keys that jump directly to a pane, filled from the optional third part of the Pane
        /// value.
        /// </summary>
        private static readonly Dictionary<Key, INavigationProxy> SpecialPanes = new Dictionary<Key, INavigationProxy>();
        /// <summary>
        /// Maps a row number to the panes in that row, in column order. _row and _column index into
        /// this table, and FixUpFocus keeps them in step with the focused pane.
        /// </summary>
        private static readonly Dictionary<int, List<INavigationProxy>> Panes = new Dictionary<int, List<INavigationProxy>>();
        private static int _row;
        private static int _column;
        /// <summary>
        /// Set while the GotFocus handler refocuses a pane, so the focus events that refocus raises
        /// do not start another round.
        /// </summary>
        private static bool _isFocusing;
        /// <summary>
        /// While this menu holds keyboard focus, the KeyUp handler ignores every key.
        /// </summary>
        private static Menu mainMenu;

        private static INavigationProxy CurrentPane { get; set; }

        public static void SetPane(DependencyObject d, string value)
        {
            d.SetValue(PaneProperty, value);
        }

        public static string GetPane(DependencyObject d)
        {
            return d.GetValue(PaneProperty) as string;
        }
        
        /// <summary>
        /// The value is ignored; the target itself must be the Menu to watch.
        /// </summary>
        public static void SetMenu(DependencyObject d, string value)
        {
            mainMenu = (Menu) d;
        }

        /// <summary>
        /// Moves right, then to the start of the next row, then wraps to row 0. E.g. with rows
        /// 0:[A,B] and 1:[C], from B at (0,1) column 2 is past the end, so row 1 gives C. From C,
        /// row 2 is missing, so focus wraps to A. Any missing row number also wraps, so rows are
        /// expected to be numbered without gaps.
        /// </summary>
        public static void NextPane()
        {
            _column++;
            if (_column < Panes[_row].Count)
            {
                
                Focus(Panes[_row][_column]);
                return;
            }
            
            _column = 0;
            _row++;

            if (Panes.ContainsKey(_row))
            {
                var row = Panes[_row];
                if (_column < row.Count)
                {
         
                    Focus(Panes[_row][_column]);
                    return;
                }
            }
            
            _row = 0;
            Focus(Panes[_row][_column]);
        }

        /// <summary>
        /// Mirrors NextPane. With the same rows, from C at (1,0) column -1 sends focus to row 0's
        /// last pane, B. From A at (0,0), row -1 sends focus to the last pane of the last row in
        /// the dictionary's enumeration.
        /// </summary>
        public static void PreviousPane()
        {
            _column--;
            if (_column < Panes[_row].Count && _column >= 0)
            {
                
                Focus(Panes[_row][_column]);
                return;
            }

            _row--;
            if (_row >= 0)
            {
                var row = Panes[_row];
                _column = row.Count - 1;
                if (_column >= 0)
                {
                   
                    Focus(row[_column]);
                    return;
                }
            }
            
            var last = Panes.Last();
            _row = last.Key;
            _column = last.Value.Count - 1;

            Focus(Panes[_row][_column]);
        }

        /// <summary>
        /// Makes sure the current pane has a selection and focuses it through the proxy's
        /// EnsureItemSelected.
        /// </summary>
        public static void NextTab()
        {
            
            FocusTab(CurrentPane);
        }

        public static void PreviousTab()
        {
            
            FocusTab(CurrentPane);
        }

        /// <summary>
        /// Does nothing while a DataGrid cell has focus, leaving the arrow keys to the grid.
        /// Otherwise NextItem goes to the selected item, or to the DataContext of a selected
        /// element, if it implements INavigateItems.
        /// </summary>
        public static void MoveDown()
        {
            if (CurrentPane == null)
                return;
            if (Keyboard.FocusedElement is DataGridCell)
                return;
            var item = CurrentPane.SelectedItem;
            var navigator = item as INavigateItems;
            if (navigator == null && item is FrameworkElement)
                navigator = ((FrameworkElement) item).DataContext as INavigateItems;
            navigator?.NextItem();
        }

        /// <summary>
        /// Uses the same lookup as MoveDown but calls PreviousItem.
        /// </summary>
        public static void MoveUp()
        {
            if (CurrentPane == null)
                return;
            if (Keyboard.FocusedElement is DataGridCell)
                return;
            var item = CurrentPane.SelectedItem;
            var navigator = item as INavigateItems;
            if (navigator == null && item is FrameworkElement)
                navigator = ((FrameworkElement) item).DataContext as INavigateItems;
            navigator?.PreviousItem();
        }

        /// <summary>
        /// Clamps at the end: for [a,b,c], GetNext(c) is c. An item not in the list gives IndexOf
        /// -1, so the first item is returned.
        /// </summary>
        public static T GetNext<T>(this IList<T> items, T currentItem)
        {
            var index = items.IndexOf(currentItem);
            index++;
            if (index >= items.Count)
                return currentItem;
            return items[index];
        }

        /// <summary>
        /// Clamps at the start: GetPrevious(a) is a. An item not in the list gives index -2 and
        /// also comes back unchanged.
        /// </summary>
        public static T GetPrevious<T>(this IList<T> items, T currentItem)
        {
            var index = items.IndexOf(currentItem);
            index--;
            if (index < 0)
                return currentItem;
            return items[index];
        }


        /// <summary>
        /// The initial pane must be a control that GetProxy recognizes, since Focus uses that proxy
        /// directly.
        /// </summary>
        public static void Initialize(FrameworkElement observable, DependencyObject initialPane)
        {
            Focus(GetProxy(initialPane));
            observable.KeyUp += (s, e) =>
            {

                if (mainMenu?.IsKeyboardFocusWithin ?? false)
                {
                    return;
                }

                // An editor with keyboard focus keeps letters, arrows and Tab as its own input, so
                // none of them are treated as navigation here.
                if (Keyboard.FocusedElement is TextEditor)
                    return;

                if (e.Key == Key.Tab)
                {
                    // Only Shift on its own goes back; any other modifier combination moves
                    // forward.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                        PreviousPane();
                    else
                        NextPane();
                    e.Handled = true;
                    return;
                }


                if (e.Key == Key.Right || e.Key == Key.L)
                {
                    NextTab();
                    e.Handled = true;
                    return;
                }
                if (e.Key == Key.Left || e.Key == Key.J)
                {
                    PreviousTab();
                    e.Handled = true;
                    return;
                }

                if (e.Key == Key.Down || e.Key == Key.K)
                {
                    MoveDown();
                    e.Handled = true;
                    return;
                }

                if (e.Key == Key.Up || e.Key == Key.I)
                {
                    MoveUp();
                    e.Handled = true;
                    return;
                }

                // FixUpFocus runs first so _row and _column point at the jumped-to pane, and the
                // next Tab continues from there.
                INavigationProxy pane;
                if (SpecialPanes.TryGetValue(e.Key, out pane))
                {
                    FixUpFocus(pane);
                    Focus(pane);
                    e.Handled = true;
                }
            };
        }


        /// <summary>
        /// CurrentPane is set before focusing, so the GotFocus handler and later key handling see
        /// the new pane.
        /// </summary>
        private static void Focus(INavigationProxy pane)
        {
            
            CurrentPane = pane;
            CurrentPane.Focus();
            FocusTab(CurrentPane);
        }

        /// <summary>
        /// Finds the row and column of the proxy registered on load. If that proxy is in no row,
        /// only CurrentPane changes.
        /// </summary>
        private static void FixUpFocus(INavigationProxy pane)
        {
            CurrentPane = pane;
            foreach (var row in Panes)
            {
                if (row.Value.Contains(CurrentPane))
                {
                    _row = row.Key;
                    _column = row.Value.IndexOf(CurrentPane);
                    return;
                }
            }
        }

        private static void FocusTab(INavigationProxy pane)
        {
            if (pane == null)
                return;
            pane.EnsureItemSelected();
        }

        private static void PaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Null values and repeated values are ignored, and controls without a proxy are
            // skipped.
            if (e.NewValue == null || e.NewValue == e.OldValue)
                return;

            var pane = GetProxy(d);
            if (pane == null)
                return;
            // Accepts "row,column" or "row,column,Key", with commas, spaces, semicolons or colons
            // between the parts. E.g. "1; 2 F5" gives row 1, column 2 and Key.F5. At least two
            // integer parts are required, and a value with four parts sets no key.
            var parts = ((string) e.NewValue).Split(new[] {',', ' ', ';', ':'},
                                                    StringSplitOptions.RemoveEmptyEntries);
            var row = int.Parse(parts[0]);
            var column = int.Parse(parts[1]);
            var specialKey = string.Empty;
            if (parts.Length == 3)
            {
                specialKey = parts[2];
            }

            ConfigurePane(pane, row, column, specialKey);
        }

        private static void ConfigurePane(INavigationProxy pane, int row, int column, string specialKey)
        {
            var key = Key.None;
            if (!string.IsNullOrEmpty(specialKey))
                key = (Key) Enum.Parse(typeof(Key), specialKey, true);

            // Registration waits for Loaded, so only panes in the live tree can be reached;
            // Unloaded removes them again.
            pane.Loaded += (s, e) =>
            {
                
                var panes = GetOrCreateRow(row);
                // The column is a position hint. In a row holding one pane, column 3 inserts at
                // index 1, so when columns skip, the order follows load order.
                panes.Insert(Math.Min(column, panes.Count), pane);
                if (key != Key.None)
                    SpecialPanes[key] = pane;
            };

            pane.Unloaded += (s, e) =>
            {
                GetOrCreateRow(row).Remove(pane);
                if (key != Key.None)
                    SpecialPanes.Remove(key);
            };
            pane.GotFocus += (s, e) =>
            {

            
                if (e.OriginalSource is SyntaxHighlighter)
                    return; // the syntax highlighter didn't really got the focus
                if (_isFocusing)
                    return;
                // Keeps the row and column in step even when focus changes by mouse.
                FixUpFocus(pane);
                if (e.OriginalSource is ListBoxItem)
                    return; // probably clicked on one of the list item
                // Guards against the nested GotFocus that Focus raises.
                _isFocusing = true;
                Focus(pane);
                _isFocusing = false;
            };
        }

        private static List<INavigationProxy> GetOrCreateRow(int row)
        {
            List<INavigationProxy> list;
            if (Panes.TryGetValue(row, out list) == false)
            {
                list = new List<INavigationProxy>();
                Panes[row] = list;
            }
            return list;
        }

        public static INavigationProxy GetProxy(DependencyObject instance)
        {
            // Checks run from specific to general, since ListBox, DataGrid and TabControl are all
            // Selectors. Each call returns a new proxy around the same control.
            var box = instance as ListBox;
            if (box != null)
                return new SelectorProxy(box);
            var dataGrid = instance as DataGrid;
            if (dataGrid != null)
                return new DataGridProxy(dataGrid);
            var tabControl = instance as TabControl;
            if (tabControl != null)
                return new TabControlProxy(tabControl);
            var selector = instance as Selector;
            if (selector != null)
                return new SelectorProxy(selector);
            return null;
        }
    }
}

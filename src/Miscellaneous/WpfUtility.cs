/*
 * Visual-tree helpers for WPF. They cover a breadth-first search for descendants of a type, an
 * ancestor test, and focus checks that walk up from the focused element. They also queue focusing
 * and context-menu opening on the dispatcher and can dump a tree to trace output.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace HistcopySettings.Miscellaneous
{
    internal class WpfUtility
    {
        /// <summary>
        /// The search is breadth-first and lazy. A child of type T is yielded and not searched
        /// further, while any other child is queued so its own children are visited. obj itself is
        /// never yielded.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(DependencyObject obj) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>([obj]);
            while (queue.Count > 0)
            {
                var dependencyObject = queue.Dequeue();
                for (int i = 0, iLen = VisualTreeHelper.GetChildrenCount(dependencyObject); i < iLen; i++)
                {
                    var child = VisualTreeHelper.GetChild(dependencyObject, i);
                    if (child is T result)
                        yield return result;
                    else
                        queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Tests the ancestors of obj, starting with its parent and including endObj itself. If
        /// endObj is never reached, the walk runs on to the root.
        /// </summary>
        public static bool HasParent<T>(DependencyObject? obj, DependencyObject endObj) where T: DependencyObject
        {
            while (obj != null && obj != endObj)
            {
                obj = VisualTreeHelper.GetParent(obj);
                if (obj is T)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the window's focused element is target itself or lies inside it in the visual
        /// tree.
        /// </summary>
        public static bool IsFocused(Window window, DependencyObject target)
        {
            for (var ui = FocusManager.GetFocusedElement(window) as DependencyObject; ui != null; ui = VisualTreeHelper.GetParent(ui))
                if (ui == target)
                    return true;
            return false;
        }

        /// <summary>
        /// Queued on the dispatcher so the check runs after pending work. Focus is called only when
        /// focus is not already within target.
        /// </summary>
        public static void FocusIfNotFocused(Window window, UIElement target)
            => target.Dispatcher.BeginInvoke(() => { if (!IsFocused(window, target)) target.Focus(); });

        public static void ShowContextMenu(DataGrid dataGrid)
            => dataGrid.Dispatcher.BeginInvoke(() =>
            {
                // Anchors the menu to the selected row's container, falling back to the grid when
                // no container exists for the selected item.
                dataGrid.ContextMenu.PlacementTarget = (UIElement?)dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) ?? dataGrid;
                dataGrid.ContextMenu.IsOpen = true;
                // The handler unsubscribes itself on close, so repeated openings do not stack
                // handlers.
                dataGrid.ContextMenu.Closed += ContextMenu_Closed;
            });

        private static void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            var contextMenu = (ContextMenu)sender;
            contextMenu.PlacementTarget = null;
            contextMenu.Closed -= ContextMenu_Closed;
        }

        /// <summary>
        /// Conditional("TRACE") removes calls to this method from builds that lack the TRACE
        /// symbol.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Conditional("TRACE")]
        public static void WriteTree(DependencyObject obj)
            => WriteTree(obj, 0);

        [ExcludeFromCodeCoverage]
        private static void WriteTree(DependencyObject obj, int indent)
        {
            // Each depth level adds two spaces of indentation.
            Trace.WriteLine("// " + new string(' ', indent) + obj.GetType().Name);
            for (int i = 0, iLen = VisualTreeHelper.GetChildrenCount(obj); i < iLen; i++)
                WriteTree(VisualTreeHelper.GetChild(obj, i), indent + 2);
        }
    }
}

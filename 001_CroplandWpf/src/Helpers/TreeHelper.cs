using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace CroplandWpf.Helpers
{
    /// <summary>
    /// Walks up and down the visual tree. Going up falls back to the logical tree and can jump from
    /// a Popup to its PlacementTarget.
    /// </summary>
    internal static class TreeHelper
    {
        /// <summary>
        /// Get the parent of an element.
        /// </summary>
        /// <param name="element">The element to check against.</param>
        /// <returns>The parent element.</returns>
        public static DependencyObject GetParent(DependencyObject element)
        {
            return GetParent(element, true);
        }

        /// <summary>
        /// Get the parent of an element.
        /// </summary>
        /// <param name="element">The element to check against.</param>
        /// <param name="recurseIntoPopup">Whether or not to recurse into a popup</param>
        /// <returns>The parent element.</returns>
        private static DependencyObject GetParent(
            DependencyObject element, bool recurseIntoPopup)
        {
            // Checked before the visual parent, so the upward walk continues from the element the
            // popup is attached to instead of ending at the popup's own root.
            var popup = element as Popup;

            if (recurseIntoPopup && popup != null && popup.PlacementTarget != null)
            {
                return popup.PlacementTarget;
            }

            var visual = element as Visual;

            // The visual parent wins. Logical Parent, then TemplatedParent, are used only when it
            // is null, which covers content elements that are not Visuals. Null is returned when
            // no tree gives a parent, and for a null element.
            var parent = visual == null ? null : VisualTreeHelper.GetParent(visual);
            if (parent == null)
            {
                FrameworkElement fe = element as FrameworkElement;
                if (fe != null)
                {
                    parent = fe.Parent;
                    if (parent == null)
                    {
                        parent = fe.TemplatedParent;
                    }
                }
                else
                {
                    FrameworkContentElement fce = element as FrameworkContentElement;
                    if (fce != null)
                    {
                        parent = fce.Parent;
                        if (parent == null)
                        {
                            parent = fce.TemplatedParent;
                        }
                    }
                }
            }

            return parent;
        }

        /// <summary>
        /// Finds a parent of an element. If not found returns null.
        /// </summary>
        /// <typeparam name="T">The type of parent to find.</typeparam>
        /// <param name="startingObject">The element to search against.</param>
        /// <returns>The found element or null if not found.</returns>
        public static T FindParent<T>(DependencyObject startingObject)
            where T : DependencyObject
        {
            return FindParent<T>(startingObject, false, null);
        }

        /// <summary>
        /// Finds a parent of an element. If not found returns null.
        /// </summary>
        /// <typeparam name="T">The type of parent to find.</typeparam>
        /// <param name="startingObject">The element to search against.</param>
        /// <param name="checkStartingObject">Whether or not to check the startingObject that was passed in.</param>
        /// <returns>The found element or null if not found.</returns>
        public static T FindParent<T>(DependencyObject startingObject, bool checkStartingObject)
            where T : DependencyObject
        {
            return FindParent<T>(startingObject, checkStartingObject, null);
        }

        /// <summary>
        /// Finds a parent of an element. If not found returns null.
        /// </summary>
        /// <typeparam name="T">The type of parent to find.</typeparam>
        /// <param name="startingObject">The element to search against.</param>
        /// <param name="checkStartingObject">Whether or not to check the startingObject that was passed in.</param>
        /// <param name="additionalCheck">An additional check to perform.  If true returns element, else continue to search parent.</param>
        /// <returns>The found element or null if not found.</returns>
        public static T FindParent<T>(
            DependencyObject startingObject, bool checkStartingObject, Func<T, bool> additionalCheck)
            where T : DependencyObject
        {
            T t;
            // With checkStartingObject false the start element itself is never returned, even if
            // it is a T.
            var parent = checkStartingObject ? startingObject : GetParent(startingObject);

            while (parent != null)
            {
                t = parent as T;

                if (t != null)
                {
                    if (additionalCheck == null)
                    {
                        return t;
                    }
                    // A T that fails additionalCheck is skipped and the walk goes on upward.
                    if (additionalCheck(t)) return t;
                }

                parent = GetParent(parent);
            }

            return default(T);
        }

        /// <summary>
        /// Find a child within an element.
        /// </summary>
        /// <typeparam name="T">The type of the child element to look for.</typeparam>
        /// <param name="parent">The parent element.</param>
        /// <returns>The child element if found, else default (null).</returns>
        public static T FindChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            return FindChild<T>(parent, null);
        }

        /// <summary>
        /// Find a child within an element.
        /// </summary>
        /// <typeparam name="T">The type of the child element to look for.</typeparam>
        /// <param name="parent">The parent element.</param>
        /// <param name="additionalCheck">Additional search criteria.</param>
        /// <returns>The child element if found, else default (null).</returns>
        public static T FindChild<T>(DependencyObject parent, Func<T, bool> additionalCheck)
            where T : DependencyObject
        {
            // All direct children are tested before any recursion, so a match at this level beats
            // a deeper one. Below that, each child's subtree is searched in order, depth first.
            // Only the visual tree is searched, so template parts appear only after the template
            // is applied.
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            T child;
            for (int i = 0; i < childCount; i++)
            {
                child = VisualTreeHelper.GetChild(parent, i) as T;
                if (child != null)
                {
                    if (additionalCheck == null)
                    {
                        return child;
                    }
                    if (additionalCheck(child)) return child;
                }
            }

            for (int i = 0; i < childCount; i++)
            {
                child = FindChild<T>(VisualTreeHelper.GetChild(parent, i), additionalCheck);
                if (child != null) return child;
            }

            return default(T);
        }

        /// <summary>
        /// Determines if an element is a descendant within the tree of
        /// another element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="parent">The potential parent.</param>
        /// <returns>True if it is a descendant of the parent.</returns>
        /// <remarks>This method can cross popup boundaries.</remarks>
        public static bool IsDescendantOf(DependencyObject element, DependencyObject parent)
        {
            return IsDescendantOf(element, parent, true);
        }

        /// <summary>
        /// Determines if an element is a descendant within the tree of
        /// another element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="parent">The potential parent.</param>
        /// <param name="recurseIntoPopup">Whether or not to recurse into a popup.</param>
        /// <returns>True if it is a descendant of the parent.</returns>
        public static bool IsDescendantOf(
            DependencyObject element, DependencyObject parent, bool recurseIntoPopup)
        {
            // An element equal to parent counts as its own descendant.
            while (element != null)
            {
                if (element == parent)
                {
                    return true;
                }

                element = GetParent(element, recurseIntoPopup);
            }

            return false;
        }
    }
}

/*
 * Searches the logical tree depth-first for the first element whose Tag equals the question name
 * and asks WPF to scroll it into view. The search waits until elements have been generated.
 */
using System;
using System.Windows;

namespace ZaltaNix.Views.Congresses
{
    /// <summary>Scrolls a rendered form question (matched by its "QuestionName" Tag) into view.</summary>
    public static class FormQuestionLocator
    {
        public static void BringIntoView(DependencyObject root, string questionName)
        {
            if (string.IsNullOrEmpty(questionName)) return;
            // Runs at Loaded priority so that newly created question elements are in the tree
            // before the search starts. If nothing matches, nothing happens.
            root.Dispatcher.BeginInvoke(new Action(() =>
            {
                var el = Find(root, questionName);
                el?.BringIntoView();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private static FrameworkElement Find(DependencyObject node, string name)
        {
            if (node is FrameworkElement fe && Equals(fe.Tag, name)) return fe;
            foreach (var child in LogicalTreeHelper.GetChildren(node))
            {
                if (child is not DependencyObject d) continue;
                var found = Find(d, name);
                if (found != null) return found;
            }

            return null;
        }
    }
}

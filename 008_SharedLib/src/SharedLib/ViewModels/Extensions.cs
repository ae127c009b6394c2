/*
 * Extension helpers for walking menu and tree view-model hierarchies. The menu helpers recurse
 * through Children and raise CanExecuteChanged on every command they find. The tree helpers set
 * IsExpanded and IsSelected, climbing through Parent or descending through Children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SkinInterfaces;

namespace SharedLib.ViewModels
{
    public static class Extensions
    {
        /// <summary>
        /// Walks the menu tree depth-first and raises CanExecuteChanged on each item that has a
        /// command. A null Children sequence ends that branch at the null check.
        /// </summary>
        public static void BinderRaiseExecChanged(this IEnumerable<IMenuItemViewModel> binders)
        {
            if (binders == null)
            {
                return;
            }
            foreach (IMenuItemViewModel mb in binders)
            {
                if (mb.Command != null)
                {
                    mb.Command.RaiseCanExecuteChanged();
                }
                BinderRaiseExecChanged(mb.Children);
            }
        }

        /// <summary>
        /// Does the same walk starting from one item. Each child is visited through this overload,
        /// so its null check skips null entries in Children.
        /// </summary>
        public static void BinderRaiseExecChanged(this IMenuItemViewModel binder)
        {
            if (binder == null)
            {
                return;
            }
            binder.Command?.RaiseCanExecuteChanged();
            foreach (var subBinder in binder.Children)
            {
                BinderRaiseExecChanged(subBinder);
            }
        }

        /// <summary>
        /// Recurses to the root first, so expansion runs from the top ancestor down and ends with
        /// the item itself. A null Parent stops the climb.
        /// </summary>
        public static void ExpandTree(this ITreeItemViewModel model)
        {
            if (model == null)
            {
                return;
            }
            ExpandTree(model.Parent);
            model.IsExpanded = true;
        }

        public static void ExpandAndSelect(this ITreeItemViewModel model, IEnumerable<ITreeItemViewModel> tree)
        {
            if (tree == null)
            {
                return;
            }
            if (model == null)
            {
                return;
            }
            // Only the items yielded by tree are reset; their children are not visited. The reset
            // must come before ExpandTree, or it would collapse the path just opened.
            tree.ToList().ForEach((ITreeItemViewModel x) =>
            {
                x.IsSelected = false;
                x.IsExpanded = false;
            });
            ExpandTree(model);
            model.IsSelected = true;
        }

        public static void ExpandAll(this ITreeItemViewModel model)
        {
            if (model == null)
            {
                return;
            }
            if (model.Children != null)
            {
                // Children are expanded before the item itself, depth-first, over a copy taken by
                // ToList.
                model.Children.ToList().ForEach((ITreeItemViewModel x) =>
                {
                    ExpandAll(x);
                });
            }
            model.IsExpanded = true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using SharedLib;
using SharedLib.ViewModels;
using SkinInterfaces;
using Xunit;

namespace Enterprise.Tests
{
    public class ViewModelTests
    {
        [PropertyMap("Title"), PropertyMap("Developer")]
        public class TitleField : SearchField<string>
        {
            public override string Value { get => value; set => SetProperty(ref this.value, value); }
        }

        class Menu : IMenuItemViewModel
        {
            public string Header { get; set; }
            public IExecutionChangedAwareCommand Command { get; set; }
            public List<IMenuItemViewModel> Items = new List<IMenuItemViewModel>();
            public IEnumerable<IMenuItemViewModel> Children => Items;
        }

        [Fact]
        public void TreeItemCheckStatesAndExpansion()
        {
            var a = new TreeItemViewModel("a");
            var b = new TreeItemViewModel("b");
            var root = new TreeItemViewModel("root", false, new List<TreeItemViewModel> { a, b });
            root.Initialize();

            a.IsChecked = true;
            Assert.Null(root.IsChecked);
            b.IsChecked = true;
            Assert.True(root.IsChecked);
            root.IsChecked = false;
            Assert.False(a.IsChecked);
            Assert.False(b.IsChecked);

            a.IsExpanded = true;
            b.ExpandAndSelect(new ITreeItemViewModel[] { root, a, b });
            Assert.True(root.IsExpanded && b.IsSelected);
            Assert.False(a.IsExpanded);
        }

        [Fact]
        public void MenuCommandsAreRaisedBelowAParentWithoutCommand()
        {
            var counts = new int[2];
            var children = Enumerable.Range(0, 2).Select(i =>
            {
                var command = new SimpleCommand<object, object>(p => true, p => { });
                command.CanExecuteChanged += (s, e) => counts[i]++;
                return new Menu { Command = command };
            });
            var root = new Menu { Header = "File" };
            root.Items.AddRange(children);

            root.BinderRaiseExecChanged();
            Assert.Equal(new[] { 1, 1 }, counts);
        }

        [Fact]
        public void SelectDisplayPairNotifiesOldValueAndNeedsAnEntity()
        {
            var pair = new SelectDisplayViewModel<int>(1, "one");
            var seen = new List<PropertyChangedEventArgsEx>();
            pair.PropertyChanged += (s, e) => seen.Add((PropertyChangedEventArgsEx)e);
            pair.Value = 2;
            pair.Value = 2;
            Assert.Single(seen);
            Assert.Equal(1, seen[0].OldValue);
            Assert.Throws<ArgumentNullException>(() => new SelectDisplayViewModel<int, string, object>(1, "one", null));
        }

        [Fact]
        public void SearchFieldIsExportedWithItsTargetProperties()
        {
            var field = new CompositionContainer(new TypeCatalog(typeof(TitleField))).GetExportedValues<ISearchField>().Single();
            Assert.Equal(new[] { "Developer", "Title" }, field.TargetProperties.OrderBy(x => x));
            Assert.Equal(typeof(string), field.ValueType);
            Assert.False(field.HasValue);
            field.Value = "doom";
            Assert.True(field.HasValue);
        }
    }
}

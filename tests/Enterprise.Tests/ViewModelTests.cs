using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using SharedLib;
using SharedLib.ViewModels;
using SkinInterfaces;
using Xunit;

namespace Enterprise.Tests
{
    public class ViewModelTests
    {
        public class Step : ValidateViewModelBase<NullView>
        {
            string name;
            public int Refreshes;

            public Step() : base(new NullView()) { }

            [Required, StringLength(5)]
            public string Name { get => name; set => SetPropertyAndValidate(ref name, value); }

            protected override void OnRefresh() => Interlocked.Increment(ref Refreshes);
        }

        class Wizard : WizardViewModelBase<NullView>
        {
            public bool Accepted, Cancelled;
            public Wizard() : base(new NullView()) { }
            protected override void OnCancelCommand(object parameter) => Cancelled = true;
            protected override void OnAcceptCommand(object parameter) => Accepted = true;
        }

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

        class PostCounter : SynchronizationContext
        {
            public int Posts;
            public override void Post(SendOrPostCallback d, object state) { Interlocked.Increment(ref Posts); d(state); }
        }

        [Fact]
        public void ValidateViewModelReportsAndClearsErrors()
        {
            var step = new Step();
            var changed = new List<string>();
            step.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            step.Validate();
            Assert.True(step.HasErrors);
            Assert.False(step.IsValid);
            Assert.Single(step.GetErrors("Name").Cast<string>());

            step.Name = "too long";
            Assert.True(step.HasErrors);
            step.Name = "ok";
            Assert.False(step.HasErrors);
            Assert.Empty(step.GetErrors(null).Cast<string>());
            Assert.Equal(new[] { "Name", "Name", "Name" }, changed);
        }

        [Fact]
        public void DeferredRefreshRunsOnceAfterTheLastCall()
        {
            var step = new Step();
            step.DeferrRefresh();
            step.DeferrRefresh();
            step.DeferrRefresh();
            Assert.Equal(0, step.Refreshes);
            Assert.True(SpinWait.SpinUntil(() => step.Refreshes > 0, 5000));
            Thread.Sleep(500);
            Assert.Equal(1, step.Refreshes);
        }

        [Fact]
        public void WizardMovesOnOnlyFromAValidStep()
        {
            var first = new Step();
            var last = new Step();
            var wizard = new Wizard { Items = new List<object> { first, last } };
            var raised = 0;
            wizard.MoveNextCommand.CanExecuteChanged += (s, e) => raised++;
            wizard.SelectFirstOrDefault();
            Assert.True(raised > 0);
            Assert.True(wizard.IsNextLast);
            Assert.True(wizard.MoveNextCommand.CanExecute(null));
            Assert.False(wizard.MovePreviousCommand.CanExecute(null));
            Assert.False(wizard.AcceptCommand.CanExecute(null));

            wizard.MoveNextCommand.Execute(null);
            Assert.Same(first, wizard.SelectedItem);
            Assert.True(first.HasErrors);

            first.Name = "abc";
            wizard.MoveNextCommand.Execute(null);
            Assert.Same(last, wizard.SelectedItem);
            Assert.False(wizard.MoveNextCommand.CanExecute(null));
            Assert.True(wizard.AcceptCommand.CanExecute(null));
            wizard.AcceptCommand.Execute(null);
            Assert.True(wizard.Accepted);

            wizard.MovePreviousCommand.Execute(null);
            Assert.Same(first, wizard.SelectedItem);
            wizard.SelectedItem = new Step();
            Assert.Same(first, wizard.SelectedItem);
        }

        [Fact]
        public void SimpleCommandAsksRunsAndNotifiesOnItsOwnContext()
        {
            object ran = null;
            var allowed = false;
            var context = new PostCounter();
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            var command = new SimpleCommand<object, object>(p => allowed, p => ran = p);
            SynchronizationContext.SetSynchronizationContext(old);
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;

            Assert.False(command.CanExecute(null));
            allowed = true;
            command.RaiseCanExecuteChanged();
            Assert.True(command.CanExecute(null));
            command.Execute("x");
            Assert.Equal("x", ran);

            var other = new Thread(command.RaiseCanExecuteChanged);
            other.Start();
            other.Join();
            Assert.Equal(2, raised);
            Assert.Equal(1, context.Posts);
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

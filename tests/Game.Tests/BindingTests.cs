/*
 * Checks the data-binding library against the engine stub: a binding that follows a dotted path
 * from a source registered by name with a BindingManager, and that is bound when the source
 * arrives and unbound when it leaves; the change events of the observable list and dictionary; and
 * a relay command's condition. Describe turns each collection event into "Action new/old" text, so
 * a whole sequence of events compares as one string array.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BindingTests
    {
        /// <summary>
        /// Setters go through the base class's SetProperty, so that a change reaches the bindings,
        /// as the asserts after each assignment require.
        /// </summary>
        private class Model : BindableObject
        {
            private string name;
            private Model child;

            public string Name { get { return name; } set { SetProperty(ref name, value); } }
            public Model Child { get { return child; } set { SetProperty(ref child, value); } }
        }

        [Fact]
        public void BindingFollowsTheRegisteredSourceAlongItsPath()
        {
            var manager = new GameObject("BindingManager").AddComponent<BindingManager>();
            var viewModel = new Model { Child = new Model { Name = "a" } };
            manager.AddSource(viewModel, "TestViewModel");
            var context = new GameObject("Panel").AddComponent<DataContext>();
            context.sourceName = "TestViewModel";
            var target = new Model();
            // The path runs through Child, so the binding must follow both a change of Child.Name
            // and a new Child object, as the next asserts check.
            context.AddBinding(new Binding("Child.Name", target, "Name"));
            Assert.Equal("a", target.Name);

            viewModel.Child.Name = "b";
            Assert.Equal("b", target.Name);
            viewModel.Child = new Model { Name = "c" };
            Assert.Equal("c", target.Name);
        }

        [Fact]
        public void SourceAddedAfterTheBindingBindsItAndRemovingItUnbinds()
        {
            var manager = new GameObject("BindingManager").AddComponent<BindingManager>();
            var context = new GameObject("Panel").AddComponent<DataContext>();
            context.sourceName = "LateViewModel";
            var target = new Model();
            var binding = new Binding("Name", target, "Name");
            context.AddBinding(binding);
            // No source is registered under "LateViewModel" yet, so the binding has nothing to
            // resolve against.
            Assert.False(binding.IsBinded);

            var viewModel = new Model { Name = "late" };
            manager.AddSource(viewModel, "LateViewModel");
            Assert.Equal("late", target.Name);

            // Once the source is removed, a later change must not reach the target, which keeps
            // "late".
            manager.RemoveSource(viewModel);
            viewModel.Name = "gone";
            Assert.False(binding.IsBinded);
            Assert.Equal("late", target.Name);
        }

        [Fact]
        public void ObservableCollectionsRaiseTheMatchingActions()
        {
            var events = new List<string>();
            var list = new ObservableList<int>();
            list.CollectionChanged += (sender, e) => events.Add(Describe(e));
            list.AddRange(new[] { 3, 1 });
            list.Add(2);
            list[0] = 4;
            list.Remove(1);
            list.Sort();
            list.Clear();
            // Traced: AddRange gives [3,1]; Add gives [3,1,2]; list[0]=4 replaces 3, giving
            // [4,1,2]; Remove(1) gives [4,2] with 1 as old item; Sort gives [2,4] as one Move;
            // Clear is a Reset with no items.
            Assert.Equal(new[] { "Add 3,1/", "Add 2/", "Replace 4/3", "Remove /1", "Move 2,4/", "Reset /" }, events);

            events.Clear();
            var dictionary = new ObservableDictionary<string, int>();
            dictionary.CollectionChanged += (sender, e) => events.Add(Describe(e));
            dictionary.Add("a", 1);
            dictionary["a"] = 2;
            dictionary["b"] = 3;
            dictionary.Remove("a");
            dictionary.Clear();
            // Pairs print as "[key, value]"; the indexer on an existing key is a Replace, and on a
            // new key an Add.
            Assert.Equal(new[] { "Add [a, 1]/", "Replace [a, 2]/[a, 1]", "Add [b, 3]/", "Remove /[a, 2]", "Reset /" }, events);
        }

        [Fact]
        public void RelayCommandCanExecuteFollowsItsCondition()
        {
            bool allowed = false;
            var command = new RelayCommand(() => { }, () => allowed);
            Assert.False(command.CanExecute());
            allowed = true;
            Assert.True(command.CanExecute());
            // A command built without a condition can always execute.
            Assert.True(new RelayCommand(() => { }).CanExecute());
        }

        private static string Describe(NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems can be null, which Join shows as an empty side.
            return e.Action + " " + Join(e.NewItems) + "/" + Join(e.OldItems);
        }

        private static string Join(IList items)
        {
            return items == null ? "" : string.Join(",", items.Cast<object>());
        }
    }
}

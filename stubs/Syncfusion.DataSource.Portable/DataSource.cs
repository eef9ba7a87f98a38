// Stand-in for Syncfusion's data source library (Syncfusion.DataSource.Portable), which is not served here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    /// <summary>
    /// Groups a source collection for a list. It keeps no copy of the source: Refresh() works the
    /// current items out again.
    /// </summary>
    public class DataSource
    {
        public DataSource()
        {
            GroupDescriptors = new ObservableCollection<GroupDescriptor>();
            GroupDescriptors.CollectionChanged += (s, e) => OnChanged();
            DisplayItems = new List<object>();
            Groups = new List<GroupResult>();
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; }

        /// <summary>The collection the items come from; the list that owns this source sets it.</summary>
        public IEnumerable Source { get; set; }

        /// <summary>The items, as of the last Refresh().</summary>
        public IList<object> DisplayItems { get; private set; }

        /// <summary>The top-level groups, as of the last Refresh(); empty without group descriptors.</summary>
        public IList<GroupResult> Groups { get; private set; }

        /// <summary>Raised when the descriptors change, so the owner refreshes.</summary>
        public event EventHandler Changed;

        void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public void Refresh()
        {
            DisplayItems = (Source?.Cast<object>() ?? Enumerable.Empty<object>()).ToList();
            Groups = GroupDescriptors.Count == 0 ? new List<GroupResult>() : MakeGroups(DisplayItems, 0);
        }

        /// <summary>Groups keep the order in which their first item comes.</summary>
        List<GroupResult> MakeGroups(IList<object> items, int level)
        {
            var descriptor = GroupDescriptors[level];
            var groups = new List<GroupResult>();
            var byKey = new Dictionary<object, GroupResult>();
            GroupResult nullGroup = null;
            foreach (var item in items)
            {
                object key = ReadPath(item, descriptor.PropertyName);
                GroupResult group;
                if (key == null)
                    group = nullGroup;
                else
                    byKey.TryGetValue(key, out group);
                if (group == null)
                {
                    group = new GroupResult(key, level + 1);
                    groups.Add(group);
                    if (key == null)
                        nullGroup = group;
                    else
                        byKey[key] = group;
                }
                group.AddItem(item);
            }
            if (level + 1 < GroupDescriptors.Count)
                foreach (var group in groups)
                    group.SetSubGroups(MakeGroups(group.Items, level + 1));
            return groups;
        }

        /// <summary>Reads a property, or a dotted path of properties, of an item; null if any step is missing.</summary>
        public static object ReadPath(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            foreach (var name in path.Split('.'))
            {
                if (item == null)
                    return null;
                PropertyInfo property = item.GetType().GetRuntimeProperty(name);
                if (property == null)
                    return null;
                item = property.GetValue(item);
            }
            return item;
        }
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    /// <summary>One group: its key, its items and, below the last level, its sub-groups.</summary>
    public class GroupResult
    {
        readonly List<object> items = new List<object>();

        public GroupResult(object key, int level)
        {
            Key = key;
            Level = level;
        }

        public object Key { get; }

        public int Level { get; }

        public IList<object> Items => items;

        public int Count => items.Count;

        public IList<GroupResult> Groups { get; private set; }

        internal void AddItem(object item) => items.Add(item);

        internal void SetSubGroups(IList<GroupResult> groups) => Groups = groups;

        public override string ToString() => Key?.ToString() ?? string.Empty;
    }
}

/*
 * Describes filter conditions as a tree of objects and does not evaluate them. EqualsFilter and
 * ContainsFilter are leaves that pair a property name with a string value, while AndFilter,
 * OrFilter and NotFilter hold child filters. The base class's And, Or and Not methods wrap the
 * receiver, and any argument, in a new node, so conditions can be chained fluently.
 */
using System;
using System.Collections.Generic;

namespace RenveVan.Services
{
    public abstract class Filter
    {
        /// <summary>
        /// Nodes are not flattened: a.And(b).And(c) yields AndFilter(AndFilter(a, b), c), a
        /// two-level tree.
        /// </summary>
        public AndFilter And(Filter filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");

            return new AndFilter(this, filter);
        }

        public OrFilter Or(Filter filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");

            return new OrFilter(this, filter);
        }

        public NotFilter Not()
        {
            return new NotFilter(this);
        }
    }

    public class AndFilter : Filter
    {
        public List<Filter> Filters { get; set; }

        /// <summary>
        /// Starts with an empty list so that children can be added through Filters afterwards.
        /// </summary>
        public AndFilter()
        {
            Filters = new List<Filter>();
        }

        /// <summary>
        /// Copies the array into a new list, and a call with no arguments gives an empty list. Only
        /// a null array is rejected; null elements inside it are kept.
        /// </summary>
        public AndFilter(params Filter[] filters)
        {
            if (filters == null)
                throw new ArgumentNullException("filters");

            Filters = new List<Filter>(filters);
        }
    }

    public class OrFilter : Filter
    {
        public List<Filter> Filters { get; set; }

        public OrFilter()
        {
            Filters = new List<Filter>();
        }

        public OrFilter(params Filter[] filters)
        {
            if (filters == null)
                throw new ArgumentNullException("filters");

            Filters = new List<Filter>(filters);
        }
    }

    public class NotFilter : Filter
    {
        public Filter InnerFilter { get; set; }

        /// <summary>
        /// Leaves InnerFilter null until it is assigned.
        /// </summary>
        public NotFilter()
        {
        }

        public NotFilter(Filter innerFilter)
        {
            if (innerFilter == null)
                throw new ArgumentNullException("innerFilter");

            InnerFilter = innerFilter;
        }
    }

    public class EqualsFilter : Filter
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }
        
        public EqualsFilter()
        {
            PropertyName = "";
            Value = "";
        }

        public EqualsFilter(string propertyName, string value)
        {
            PropertyName = propertyName;
            Value = value;
        }
    }

    public class ContainsFilter : Filter
    {
        public string PropertyName { get; set; }
        public string Value { get; set; }

        public ContainsFilter()
        {
            PropertyName = "";
            Value = "";
        }

        public ContainsFilter(string propertyName, string value)
        {
            PropertyName = propertyName;
            Value = value;
        }
    }
}

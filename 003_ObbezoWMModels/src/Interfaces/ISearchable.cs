/*
 * Supplies a predicate that tests an item of type T against a search string.
 */
using System;
using System.Linq.Expressions;

namespace Obbezo.WM.Models.Interfaces
{
    public interface ISearchable<T>
    {
        Func<T, string, bool> SearchFunction { get; }
    }
}

/*
 * Joins a sequence of arrays into one array, keeping array order and element order; for example
 * {1, 2}, {} and {3} give {1, 2, 3}.
 */
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class ListExtensions
    {
        public static T[] Flatten<T>(this IEnumerable<T[]> list)
        {
            List<T> items = new List<T>();
            foreach (var listItem in list)
            {
                foreach (var item in listItem)
                {
                    items.Add(item);
                }
            }
            return items.ToArray();
        }
    }
}

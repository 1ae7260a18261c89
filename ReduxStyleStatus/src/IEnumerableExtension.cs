/*
 * Copies any sequence into a new List in enumeration order, adding one element at a time.
 */
using System.Collections.Generic;

public static class IEnumerableExtension {
    public static List<T> ToList<T>(this IEnumerable<T> collection) {
        var list = new List<T>();

        foreach (var item in collection) {
            list.Add(item);
        }

        return list;
    }
}

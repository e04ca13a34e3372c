/*
 * Recycles List<T> instances per element type: Get pops a pooled list or makes a new one, and
 * Release clears a list and pushes it back unless it is already pooled.
 */
using System.Collections.Generic;

/// <summary>
/// Listの使い回しプール.
/// </summary>
public static class ListPool<T>
{
    private static readonly Stack<List<T>> pool = new Stack<List<T>>();

    /// <summary>
    /// 空のListを取得します.
    /// </summary>
    public static List<T> Get()
    {
        lock (pool)
        {
            return pool.Count > 0 ? pool.Pop() : new List<T>();
        }
    }

    /// <summary>
    /// Listを空にしてプールへ返却します（二重返却は無視）.
    /// </summary>
    public static void Release(List<T> list)
    {
        if (list == null)
        {
            return;
        }

        // Cleared before the duplicate check, so releasing a list twice still leaves it empty.
        list.Clear();

        lock (pool)
        {
            if (!pool.Contains(list))
            {
                pool.Push(list);
            }
        }
    }
}

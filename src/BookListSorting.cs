using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Sorting and quick search for the My Books tray. The direction strings are also the arrows shown
/// after the sort labels.
/// </summary>
public static class BookListSorting
{
	public static string Ascending = "\u25B2";
	public static string Descending = "\u25BC";
	public static string RightArrow = "\u25B6";
	
	/// <summary>
	/// Returns a new array ordered by the book field named by key ("bookID" orders by id, i.e. date
	/// added); an empty key keeps the given order. Text compares case-insensitively, and books
	/// without data or without the field count as empty text. A null list stays null.
	/// </summary>
	public static int[] SortBookList(int[] ids, Dictionary<int, Hashtable> books, string key, string direction)
	{
		if (ids == null || string.IsNullOrEmpty(key)) return ids;
		if (key == "bookID")
			return direction == Descending ? ids.OrderByDescending(id => id).ToArray() : ids.OrderBy(id => id).ToArray();
		Func<int, string> field = id => GetField(books, id, key);
		if (direction == Descending)
			return ids.OrderByDescending(field, StringComparer.OrdinalIgnoreCase).ToArray();
		return ids.OrderBy(field, StringComparer.OrdinalIgnoreCase).ToArray();
	}
	
	/// <summary>
	/// Keeps, in order, the books whose field contains the filter text, ignoring case.
	/// </summary>
	public static int[] FilterBookList(string filter, int[] ids, Dictionary<int, Hashtable> books, string field)
	{
		if (ids == null) return null;
		return ids.Where(id => GetField(books, id, field).IndexOf(filter ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
	}
	
	static string GetField(Dictionary<int, Hashtable> books, int id, string key)
	{
		Hashtable book;
		if (books == null || !books.TryGetValue(id, out book) || book == null || book[key] == null) return string.Empty;
		return book[key].ToString();
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Aperture
{
	/// <summary>
	/// Loops written as calls, so that no generic enumerator has to be compiled ahead of time. A
	/// null source runs nothing; the items of a JToken are its children, those of a Transform its
	/// child transforms; a string is a value that is not loaded and has no items.
	/// </summary>
	public static class AotSafe
	{
		public static void ForEach<T>(object source, Action<T> action)
		{
			foreach (object item in Items(source))
				action(item is T typed ? typed : item is JToken token ? token.ToObject<T>() : (T)item);
		}

		public static void ForEach(object source, Action<JToken> action) { ForEach<JToken>(source, action); }

		public static void ForEach(JToken source, Action<JToken> action) { ForEach<JToken>(source, action); }

		public static void ForEach(Transform source, Action<Transform> action) { ForEach<Transform>(source, action); }

		public static void ForEach<T>(IEnumerable<T> source, Action<T> action) { ForEach<T>((object)source, action); }

		// The items at that index, as a list: empty when the source is shorter.
		public static List<T> WhereElementAt<T>(IEnumerable<T> source, int index)
		{
			return source.Where((item, i) => i == index).ToList();
		}

		private static IEnumerable Items(object source)
		{
			if (source == null || source is string)
				return new object[0];
			if (source is JToken token)
				return token.Children().ToList();
			return ((IEnumerable)source).Cast<object>().ToList();
		}
	}

	public static class ForEachExtensions
	{
		public static void ForEach(this JToken source, Action<JToken> action) { AotSafe.ForEach<JToken>(source, action); }

		public static void ForEach<T>(this JToken source, Action<T> action) { AotSafe.ForEach<T>(source, action); }

		public static void ForEach(this Transform source, Action<Transform> action) { AotSafe.ForEach<Transform>(source, action); }

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) { AotSafe.ForEach<T>(source, action); }
	}
}

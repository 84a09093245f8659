using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Qualerel {
	/// <summary>
	/// A node with a key, a value and its children; keys are unique in a tree.
	/// </summary>
	public sealed class Tree<K, V> {
		public readonly K key;
		public readonly V value;
		public readonly FSharpList<Tree<K, V>> children;

		public Tree(K key, V value, FSharpList<Tree<K, V>> children) {
			this.key = key;
			this.value = value;
			this.children = children;
		}
	}

	public static class TreeModule {
		static FSharpFunc<T, U> fun<T, U>(Func<T, U> f) {
			return FSharpFunc<T, U>.FromConverter(new Converter<T, U>(f));
		}

		static bool hasKey<K, V>(K key, Tree<K, V> node) {
			return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<K>(key, node.key);
		}

		/// <summary>
		/// Each node with its depth, the root first, each node before its children.
		/// </summary>
		static IEnumerable<Tuple<Tree<K, V>, int>> nodes<K, V>(Tree<K, V> tree, int depth) {
			return new[] { Tuple.Create(tree, depth) }.Concat(tree.children.SelectMany(child => nodes(child, depth + 1)));
		}

		public static int depth<K, V>(K key, Tree<K, V> tree) {
			return nodes(tree, 0).First(n => hasKey(key, n.Item1)).Item2;
		}

		public static FSharpFunc<Tree<K, V>, V> value<K, V>(K key) {
			return fun<Tree<K, V>, V>(tree => nodes(tree, 0).First(n => hasKey(key, n.Item1)).Item1.value);
		}

		public static FSharpFunc<Tree<K, V>, Tree<K, V>> removeChildren<K, V>(K key) {
			FSharpFunc<Tree<K, V>, Tree<K, V>> remove = null;
			remove = fun<Tree<K, V>, Tree<K, V>>(tree => new Tree<K, V>(tree.key, tree.value,
				hasKey(key, tree) ? FSharpList<Tree<K, V>>.Empty : ListModule.Map(remove, tree.children)));
			return remove;
		}

		public static IEnumerable<K> depthFirst<K, V>(Tree<K, V> tree) {
			return nodes(tree, 0).Select(n => n.Item1.key);
		}
	}

	public static class Seq {
		/// <summary>
		/// Some of the n-th element (from 0), None past the end.
		/// </summary>
		public static FSharpFunc<IEnumerable<T>, FSharpOption<T>> at<T>(int n) {
			return FSharpFunc<IEnumerable<T>, FSharpOption<T>>.FromConverter(source => SeqModule.TryItem(n, source));
		}
	}

	public static class List {
		public static FSharpList<T> removeAt<T>(int i, FSharpList<T> list) {
			return ListModule.OfSeq(list.Where((x, j) => j != i));
		}
	}
}

using Privobex.BuildMaster.Extensibility.Predicates;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>
        /// The predicates of an older action group, as a tree addressed by paths: the indexes of the
        /// children from the root group, comma-separated ("" is the root, "0,2" the third predicate
        /// of the root's first group).
        /// </summary>
        public static class Predicates
        {
            /// <summary>The predicate at the path.</summary>
            public static PredicateBase FromPath(PredicateBase root, string path)
            {
                var current = root;
                foreach (var index in Indexes(path))
                    current = ((GroupPredicateBase)current).Predicates[index];
                return current;
            }

            /// <summary>Adds the predicate to the end of the group at the path; returns the root.</summary>
            public static PredicateBase AddTo(PredicateBase root, PredicateBase predicate, string path)
            {
                var group = (GroupPredicateBase)FromPath(root, path);
                group.Predicates = [.. group.Predicates ?? [], predicate];
                return root;
            }

            /// <summary>Puts the predicate in place of the one at the path; returns the root (the predicate itself for the root path).</summary>
            public static PredicateBase SetAt(PredicateBase root, PredicateBase predicate, string path)
            {
                var indexes = Indexes(path);
                if (indexes.Length == 0)
                    return predicate;
                var parent = (GroupPredicateBase)FromPath(root, string.Join(",", indexes.Take(indexes.Length - 1)));
                parent.Predicates[indexes[indexes.Length - 1]] = predicate;
                return root;
            }

            /// <summary>Removes the predicate at the path from its group; returns the root.</summary>
            public static PredicateBase RemoveAt(PredicateBase root, string path)
            {
                var indexes = Indexes(path);
                if (indexes.Length == 0)
                    throw new ArgumentException("The root predicate cannot be removed.", nameof(path));
                var parent = (GroupPredicateBase)FromPath(root, string.Join(",", indexes.Take(indexes.Length - 1)));
                var index = indexes[indexes.Length - 1];
                parent.Predicates = parent.Predicates.Where((_, i) => i != index).ToArray();
                return root;
            }

            private static int[] Indexes(string path)
                => string.IsNullOrEmpty(path) ? [] : path.Split(',').Select(int.Parse).ToArray();
        }
    }
}

using System.Collections.ObjectModel;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// Represents a mutable object graph describing an item in the file system of a machine on which
/// BuildMaster in installed.
/// </summary>
public sealed class DirectoryEntryBuilder
{
    /// <summary>
    /// Children are reached only through this list, which keeps each child's Parent in step with
    /// it.
    /// </summary>
    private DirectoryEntryBuilderList children;
    private List<FileEntryInfo> files = new List<FileEntryInfo>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryEntryBuilder"/> with the specified name.
    /// </summary>
    /// <param name="name">Name to use for this directory.</param>
    public DirectoryEntryBuilder(string name)
    {
        if (name == null)
            throw new ArgumentNullException("name");

        this.Name = name;
        this.children = new DirectoryEntryBuilderList(this);
    }

    /// <summary>
    /// Gets the name of the directory.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets the parent directory if any, or null.
    /// </summary>
    public DirectoryEntryBuilder? Parent { get; private set; }
    /// <summary>
    /// Gets a collection of each of these item's child directories.
    /// </summary>
    public DirectoryEntryBuilderList Directories => this.children;
    /// <summary>
    /// Directory file entries.
    /// </summary>
    public ReadOnlyCollection<FileEntryInfo> Files => new ReadOnlyCollection<FileEntryInfo>(this.files);
    /// <summary>
    /// Gets the complete, fully-qualified path of the directory.
    /// </summary>
    public string Path => this.GetPath("/");

    /// <summary>Gets the complete, fully-qualified path of the directory.</summary>
    /// <param name="separator">The path separator.</param>
    /// <returns>Complete, fully-qualified path of the directory that uses the specified path separator.</returns>
    public string GetPath(string separator) => this.GetPath(separator, false);
    /// <summary>Gets the complete, fully-qualified path of the directory.</summary>
    /// <param name="separator">The path separator.</param>
    /// <param name="omitEmptyNames">Value indicating whether to omit the names of this item's empty parents.</param>
    /// <returns>Complete, fully-qualified path of the directory that uses the specified path separator.</returns>
    public string GetPath(string separator, bool omitEmptyNames)
    {
        // Walks from this node up to the root, collecting names leaf-first, then reverses them.
        if (separator == null)
            throw new ArgumentNullException("separator");

        var node = this;
        var paths = new List<string>();
        while (node != null)
        {
            // With omitEmptyNames, root names such as "" are skipped, so the result has no leading
            // separator.
            if (!omitEmptyNames || !string.IsNullOrEmpty(node.Name))
            {
                var temp  = node.Name;
                if (temp.EndsWith(separator))
                    temp = temp.Substring(0, temp.Length - separator.Length);

                paths.Add(temp);
            }
            node = node.Parent;
        }

        // A single name is returned as it is, so a root named "C:/" keeps its trailing separator.
        if (paths.Count == 1)
            return this.Name;

        paths.Reverse();
        return string.Join(separator, paths.ToArray());
    }

    /// <summary>
    /// Adds a new file to this <see cref="DirectoryEntryBuilder"/>.
    /// </summary>
    /// <param name="name">Name of the file.</param>
    /// <returns>Newly created file entry.</returns>
    public FileEntryInfo AddFile(string name)
    {
        if (name == null)
            throw new ArgumentNullException("name");

        // The name is used as the path too; ToDirectoryEntryInfo later builds the full path.
        var file = new FileEntryInfo(name, name);
        this.files.Add(file);
        return file;
    }
    /// <summary>
    /// Adds a new file with the specified data and metadata to this <see cref="DirectoryEntryBuilder"/>.
    /// </summary>
    /// <param name="name">Name of the file.</param>
    /// <param name="size">File size, in bytes.</param>
    /// <param name="modified">Last-modified date.</param>
    /// <param name="fileAttributes">File attributes.</param>
    /// <returns>Newly created file entry.</returns>
    public ExtendedFileEntryInfo AddFile(string name, long size, DateTime modified, FileAttributes fileAttributes)
    {
        if (name == null)
            throw new ArgumentNullException("name");

        var file = new ExtendedFileEntryInfo(name, name, size, modified, fileAttributes);
        this.files.Add(file);
        return file;
    }

    /// <summary>
    /// Converts this <see cref="DirectoryEntryBuilder"/> object graph to an immutable, serializable <see cref="DirectoryEntryInfo"/> object.
    /// </summary>
    /// <param name="pathSeparator">Path separator to use.</param>
    /// <returns>Serializable <see cref="DirectoryEntryInfo"/> object representing this object.</returns>
    public DirectoryEntryInfo ToDirectoryEntryInfo(string pathSeparator) => this.ToDirectoryEntryInfo(pathSeparator, string.Empty);
    /// <summary>
    /// Converts this <see cref="DirectoryEntryBuilder"/> object graph to an immutable, serializable <see cref="DirectoryEntryInfo"/> object.
    /// </summary>
    /// <param name="pathSeparator">Path separator to use.</param>
    /// <param name="prependPath">Path to prepend to each object added to the graph.</param>
    /// <returns>Serializable <see cref="DirectoryEntryInfo"/> object representing this object.</returns>
    public DirectoryEntryInfo ToDirectoryEntryInfo(string pathSeparator, string prependPath) => this.ToDirectoryEntryInfo(pathSeparator, prependPath, false);
    /// <summary>
    /// Converts this <see cref="DirectoryEntryBuilder"/> object graph to an immutable, serializable <see cref="DirectoryEntryInfo"/> object.
    /// </summary>
    /// <param name="pathSeparator">Path separator to use.</param>
    /// <param name="prependPath">Path to prepend to each object added to the graph.</param>
    /// <param name="omitEmptyNames">Value indicating whether to omit the names of this item's empty parents.</param>
    /// <returns>Serializable <see cref="DirectoryEntryInfo"/> object representing this object.</returns>
    public DirectoryEntryInfo ToDirectoryEntryInfo(string pathSeparator, string prependPath, bool omitEmptyNames)
    {
        if (pathSeparator == null)
            throw new ArgumentNullException("pathSeparator");
        else if (prependPath == null)
            throw new ArgumentNullException("prependPath");

        var subdirs = new DirectoryEntryInfo[this.children.Count];
        string path;
        FileEntryInfo[] files;

        // Children are converted first, using the prefix as passed; each child adds a separator to
        // it by itself.
        for (int i = 0; i < subdirs.Length; i++)
            subdirs[i] = this.children[i].ToDirectoryEntryInfo(pathSeparator, prependPath, omitEmptyNames);

        // An empty prefix is left as is; any other prefix gets exactly one separator before the
        // directory path.
        if (prependPath != string.Empty && !prependPath.EndsWith(pathSeparator))
            prependPath += pathSeparator;

        // Example: prefix "srv", separator "/", path "a/b" gives "srv/a/b".
        path = prependPath + this.GetPath(pathSeparator, omitEmptyNames);

        files = new FileEntryInfo[this.files.Count];
        for (int i = 0; i < files.Length; i++)
        {
            if (this.files[i] is ExtendedFileEntryInfo eFile)
                files[i] = new ExtendedFileEntryInfo(eFile.Name, SafePathCombine(pathSeparator, path, eFile.Name), eFile.Size, eFile.LastModifiedDate, eFile.Attributes);
            else
                files[i] = new FileEntryInfo(this.files[i].Name, SafePathCombine(pathSeparator, path, this.files[i].Name));
        }

        return new DirectoryEntryInfo(this.Name, path, subdirs, files);
    }

    /// <summary>
    /// Selects the specified path.
    /// </summary>
    /// <param name="path">Path of the directory to select. Null or an empty string returns the current instance.</param>
    /// <param name="separator">Path separator used by <paramref name="path"/>.</param>
    /// <returns>Selected instance or null if not found.</returns>
    public DirectoryEntryBuilder? Select(string path, string separator)
    {
        // Unlike GetPath, an empty separator is rejected as well, since Split could not use it.
        if (string.IsNullOrEmpty(separator))
            throw new ArgumentNullException("separator");
        // A path equal to this node's own name selects this node; otherwise the path is taken as
        // relative to this node.
        if (string.IsNullOrEmpty(path) || path == this.Name)
            return this;

        // Empty segments are dropped, so "a//b/" selects the same node as "a/b".
        var parts = path.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        var node = this;

        foreach (var part in parts)
        {
            var found = false;
            foreach (var child in node.Directories)
            {
                // Names are compared exactly; with duplicate names the first matching child wins.
                if (child.Name == part)
                {
                    node = child;
                    found = true;
                    break;
                }
            }

            if (!found)
                return null;
        }

        return node;
    }

    /// <inheritdoc />
    public override string ToString() => this.Name;

    /// <summary>
    /// Joins two path parts with at most one added separator; an empty part returns the other one
    /// unchanged.
    /// </summary>
    private static string SafePathCombine(string? pathSeparator, string? pathA, string? pathB)
    {
        string pathAValue = pathA ?? "";
        string pathBValue = pathB ?? "";

        if (string.IsNullOrEmpty(pathAValue))
        {
            return pathBValue;
        }

        if (string.IsNullOrEmpty(pathBValue))
        {
            return pathAValue;
        }

        if (string.IsNullOrEmpty(pathSeparator))
        {
            return pathAValue + pathBValue;
        }

        // No separator is added when either side already has one at the join; if both do, the
        // result keeps both.
        if (pathA!.EndsWith(pathSeparator) || pathB!.StartsWith(pathSeparator))
        {
            return pathAValue + pathBValue;
        }

        return pathAValue + pathSeparator + pathBValue;
    }

    /// <summary>
    /// Collection of DirectoryEntryBuilder objects.
    /// </summary>
    public sealed class DirectoryEntryBuilderList : IList<DirectoryEntryBuilder>
    {
        private readonly DirectoryEntryBuilder parent;
        private readonly List<DirectoryEntryBuilder> list = new List<DirectoryEntryBuilder>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryEntryBuilderList"/> with the specified parent.
        /// </summary>
        /// <param name="parent">The parent <see cref="DirectoryEntryBuilder"/>.</param>
        public DirectoryEntryBuilderList(DirectoryEntryBuilder parent)
        {
            this.parent = parent;
        }

        /// <inheritdoc/>
        public int Count => this.list.Count;
        bool ICollection<DirectoryEntryBuilder>.IsReadOnly => false;

        /// <inheritdoc/>
        public DirectoryEntryBuilder this[int index]
        {
            get => this.list[index];
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // An item may belong to only one list, so a directory is never in two trees.
                if (value.Parent != null)
                    throw new ArgumentException("Item already has a parent.");

                // The replaced child is detached before the new one is attached.
                this.list[index].Parent = null;
                this.list[index] = value;
                value.Parent = this.parent;
            }
        }

        /// <inheritdoc/>
        public int IndexOf(DirectoryEntryBuilder item) => this.list.IndexOf(item);

        /// <inheritdoc/>
        public void Insert(int index, DirectoryEntryBuilder item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (item.Parent != null)
                throw new ArgumentException("Item already has a parent.");

            this.list.Insert(index, item);
            item.Parent = this.parent;
        }

        /// <inheritdoc/>
        public void RemoveAt(int index) => this.Remove(this[index]);

        /// <inheritdoc/>
        public void Add(DirectoryEntryBuilder item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (item.Parent != null)
                throw new ArgumentException("Item already has a parent.");

            // Parent is set before the item is added; the two steps together keep Parent and
            // membership in agreement.
            item.Parent = this.parent;
            this.list.Add(item);
        }
        /// <summary>
        /// Adds an item with the specified name.
        /// </summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>Newly created item.</returns>
        public DirectoryEntryBuilder Add(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            var item = new DirectoryEntryBuilder(name);
            this.Add(item);
            return item;
        }

        /// <inheritdoc/>
        public void Clear()
        {
            // Every child is detached so that it may be added to another parent later.
            foreach (var item in this.list)
                item.Parent = null;

            this.list.Clear();
        }

        /// <inheritdoc/>
        public bool Contains(DirectoryEntryBuilder item) => this.list.Contains(item);
        void ICollection<DirectoryEntryBuilder>.CopyTo(DirectoryEntryBuilder[] array, int arrayIndex) => this.list.CopyTo(array, arrayIndex);

        /// <inheritdoc/>
        public bool Remove(DirectoryEntryBuilder item)
        {
            var result = this.list.Remove(item);
            // Parent is cleared only when the item was in this list, so a failed remove leaves an
            // item owned elsewhere alone.
            if (result)
                item.Parent = null;
            return result;
        }

        /// <inheritdoc/>
        public IEnumerator<DirectoryEntryBuilder> GetEnumerator() => this.list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}

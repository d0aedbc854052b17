/*
 * Turns the files of one folder into selectable, loadable options and caches that list until it is
 * marked dirty. A subclass supplies the folder, the default option, and how an item is loaded and
 * removed. It may also override FillOptionsList to add its own options around the file ones.
 * Options only hold a path; a file is read only when TryLoad is called on its option.
 */
using System.Collections.Generic;
using System.IO;

namespace BelbeVo.Storages
{
    /// <summary>
    /// A folder of files, one option per file, named after the file without its extension. The
    /// options are listed again on the first use after Refresh or a removal.
    /// </summary>
    public abstract class AbstractFilesStorage<TItem, TSelf> : IStorage, IMutableStorage
        where TSelf : AbstractFilesStorage<TItem, TSelf>, new()
    {
        /// <summary>
        /// Each closed generic type has its own static field, so every TSelf subclass gets one
        /// shared instance, built through the parameterless constructor that the new() constraint
        /// requires.
        /// </summary>
        public static readonly TSelf Instance = new TSelf();

        protected readonly List<IStorageOption<TItem>> OptionsList = new List<IStorageOption<TItem>>();
        private bool _optionsDirty = true;

        protected abstract string DirectoryPath { get; }

        public abstract IStorageOption<TItem> GetDefaultOption();

        protected abstract bool TryLoadItem(string absolutePath, out TItem result, out string failReason);

        protected abstract bool TryRemoveItem(string absolutePath, out string failReason);

        /// <summary>
        /// Creates the folder when it is missing.
        /// </summary>
        public void Refresh()
        {
            Directory.CreateDirectory(DirectoryPath);
            MarkOptionsDirty();
        }

        protected void MarkOptionsDirty()
        {
            _optionsDirty = true;
        }

        protected virtual void FillOptionsList()
        {
            // A missing folder adds no file options instead of throwing; Refresh creates the
            // folder.
            if (!Directory.Exists(DirectoryPath)) return;

            var paths = Directory.GetFiles(DirectoryPath);
            // Directory.GetFiles does not guarantee any order, so sorting by full path with the
            // default string comparer keeps the listing order stable between rebuilds.
            System.Array.Sort(paths);
            foreach (var path in paths)
                OptionsList.Add(new FileOption(this, path));
        }

        private IReadOnlyList<IStorageOption<TItem>> GetOptions(bool refresh)
        {
            // Refresh sets the dirty flag, so refresh=true always rebuilds the list in this same
            // call.
            if (refresh) Refresh();
            if (_optionsDirty)
            {
                OptionsList.Clear();
                FillOptionsList();
                _optionsDirty = false;
            }

            return OptionsList;
        }

        public IReadOnlyList<ISelectableOption> GetAllOptionsAbstract(bool refresh) => GetOptions(refresh);

        public bool TryGetOption(string id, out IStorageOption<TItem> option)
        {
            // Linear scan in which the first match wins: "a.png" and "a.jpg" both get the id "a",
            // so only the one that sorts first can be found.
            foreach (var it in GetOptions(false))
            {
                if (it.Id != id) continue;
                option = it;
                return true;
            }

            option = null!;
            return false;
        }

        public IStorageOption<TItem> GetOptionOrDefault(string id)
        {
            return TryGetOption(id, out var option) ? option : GetDefaultOption();
        }

        /// <summary>
        /// Only options this instance created from a file qualify; built-in options and options
        /// from another storage return false.
        /// </summary>
        public bool CanRemoveOption(ISelectableOption option) => option is FileOption fileOption && fileOption.Storage == this;

        public bool TryRemoveOption(ISelectableOption option, out string failReason)
        {
            if (!CanRemoveOption(option))
            {
                failReason = "Built-in option";
                return false;
            }

            // The base class does not mark the list dirty here; TryRemoveItem has to do that on
            // success.
            return TryRemoveItem(((FileOption)option).Path, out failReason);
        }

        private class FileOption : IStorageOption<TItem>
        {
            public readonly AbstractFilesStorage<TItem, TSelf> Storage;
            public readonly string Path;

            public FileOption(AbstractFilesStorage<TItem, TSelf> storage, string path)
            {
                Storage = storage;
                Path = path;
                Id = System.IO.Path.GetFileNameWithoutExtension(path);
            }

            public string Id { get; }
            public string DisplayName => Id;

            public bool TryLoad(out TItem result, out string failReason) => Storage.TryLoadItem(Path, out result, out failReason);
        }
    }
}

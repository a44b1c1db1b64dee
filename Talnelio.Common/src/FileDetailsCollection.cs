/*
 * List of FileDetails backed by a private List. Add and AddRange reject null and skip an instance
 * already present. The constructor, Insert and the indexer setter write straight to the list
 * without these checks.
 */
using System.Collections;
using System.Collections.Generic;
using System;


namespace Talnelio.Common
{
    public class FileDetailsCollection : IList<FileDetails>
    {
        // Instance members

        // Holds the actual collection of FileDetails objects
        private readonly List<FileDetails> items =  new List<FileDetails>();

        // Constructors
        public FileDetailsCollection()
        {
        }

        /// <summary>
        /// Copies the items directly, so nulls and duplicates are kept. A null argument gives an
        /// empty collection.
        /// </summary>
        public FileDetailsCollection(IEnumerable<FileDetails> files)
        {
            if (files != null)
                this.items.AddRange(files);
        }

        /// <summary>
        /// Returns the first item whose Title equals title, or null. A null title matches the first
        /// item with a null Title.
        /// </summary>
        public FileDetails GetFileDetailsByTitle(string title)
        {
            foreach (var f in items)
            {
                if (f.Title == title)
                    return f;
            }

            return null;
        }

        public FileDetails GetFileDetailsById(string id)
        {
            foreach (var f in items)
            {
                if (f.Id == id)
                    return f;
            }

            return null;
        }

        /// <summary>
        /// Each call returns a new array, so changing it leaves the collection unchanged, though
        /// the FileDetails objects are shared.
        /// </summary>
        public FileDetails[] Files
        {
            get { return items.ToArray(); }
        }

        /// <summary>
        /// A null element throws partway through, and the items added before it stay.
        /// </summary>
        public void AddRange(IEnumerable<FileDetails> files)
        {
            if (files == null)
            {
                throw new ArgumentNullException(df.bxy(24402));
            }

            var e = files.GetEnumerator();
            try
            {
                while (e.MoveNext() == true)
                {
                    FileDetails f = e.Current;
                    this.Add(f);
                }
            }
            finally
            {
                if (e != null)
                    e.Dispose();
            }
        }

        // Readonly properties
        public int Count
        {
            get { return items.Count; }
        }

        public void CopyTo(FileDetails[] array, int index)
        {
            items.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return items; }
        }


        public bool IsReadOnly
        {
            get { return ((ICollection<FileDetails>)items).IsReadOnly; }
        }

        /// <summary>
        /// foreach over this class binds to this method, so elements arrive as object unless the
        /// loop variable is typed.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator<FileDetails> IEnumerable<FileDetails>.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        // Typesafe indexer
        public FileDetails this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        // Instance members

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void Insert(int index, FileDetails value)
        {
            items.Insert(index, value);
        }

        /// <summary>
        /// Throws on null and returns false if the item is absent.
        /// </summary>
        public bool Remove(FileDetails value)
        {
            if (value == null)
            {

                throw new ArgumentNullException(df.bxy(37606));
            }

            if (items.Contains(value) == false)
                return false;

            return items.Remove(value);
        }

        public bool Contains(FileDetails value)
        {
            return items.Contains(value);
        }

        public void Clear()
        {
            items.Clear();
        }

        public int IndexOf(FileDetails value)
        {
            return items.IndexOf(value);
        }

        /// <summary>
        /// Adding the same instance twice leaves Count at 1, because Contains compares references.
        /// </summary>
        public void Add(FileDetails value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(df.bxy(37606));
            }

            if (items.Contains(value) == true)
                return;

            items.Add(value);
        }

    }
}

namespace CyClone.Security
{
    using CyClone.Core;
    using CoreLib.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Represents the share-level where the cySharesList is used.
    /// Each share contains it's own access list and a unique share id properties.
    /// </summary>
    public class cySharesList
    {
        #region Private Attributes

        //Holds all the shares.
        private Dictionary<int, string> shares;
        /// <summary>
        /// Access lists keyed by the same share id as shares. Add, Remove and Clear always change
        /// both maps together.
        /// </summary>
        private Dictionary<int, cyAccessList> mappings;

        private object opLock = new object();
        /// <summary>
        /// Next share id. Ids start at 1 and only increase, and Clear does not reset them, so a
        /// removed id is not issued again.
        /// </summary>
        int pathInternalId = 1;

        #endregion
        #region Public Events

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialized copies.
        /// </summary>
        [field: NonSerialized]
        public event VerifyAccessDelegate OnVerifyAccess;

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the share top-level paths.
        /// </summary>
        public Dictionary<int, string> Shares
        {
            get
            {
                lock (opLock)
                {
                    // Returns a copy, so callers can enumerate it without holding opLock and
                    // cannot change the shares.
                    return InternalShares.ToDictionary(row => row.Key, row => row.Value);
                }
            }
        }


        #endregion
        #region Private Properties

        /// <summary>
        /// Access internal shares.
        /// </summary>
        private Dictionary<int, string> InternalShares
        {
            get
            {
                if (shares == null)
                {
                    shares = new Dictionary<int, string>();
                }
                return shares;
            }
        }

        /// <summary>
        /// Gets the <see cref="cyAccessList"/> for this share list.
        /// </summary>
        private Dictionary<int, cyAccessList> Mapings
        {
            get
            {
                if (mappings == null)
                {
                    mappings = new Dictionary<int, cyAccessList>();
                }
                return mappings;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Add a new share
        /// </summary>
        /// <param name="path">The share root directory.</param>
        /// <param name="accessList">The <see cref="cyAccessList"/> for this share root.</param>
        public int Add(string path, cyAccessList accessList)
        {
            lock (opLock)
            {
                // Ids are the keys, so the same path can be added twice under different ids.
                // Remove(string) removes all of them.
                int shareId = GetIdForPath();
                InternalShares.Add(shareId, path);
                Mapings.Add(shareId, accessList);
                return shareId;
            }
        }

        /// <summary>
        /// Update the share path.
        /// </summary>
        /// <param name="shareId">The share id to change the path.</param>
        /// <param name="path">The new share path.</param>
        /// <returns>True if the specified share id path was modified; otherwise false.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the path is null or an empty string.</exception>
        public bool Update(int shareId, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }
            lock (opLock)
            {
                if (InternalShares.ContainsKey(shareId))
                {
                    // Only the path changes; the access list stays with the id.
                    InternalShares[shareId] = path;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Remove a root share by it's id.
        /// </summary>
        /// <param name="shareId">The share id.</param>
        /// <remarks>If the share id does not exists an error will be thrown.</remarks>
        /// <exception cref="ArgumentException">Thrown if the specified id does not exists.</exception>
        public void Remove(int shareId)
        {
            lock (opLock)
            {
                if (HasShareId(shareId))
                {
                    InternalShares.Remove(shareId);
                    Mapings.Remove(shareId);
                }
                else
                {
                    throw new ArgumentException("Specified share id not found", "ShareId");
                }
            }
        }

        /// <summary>
        /// Remove a share by it's root share path.
        /// </summary>
        public void Remove(string sharePath)
        {
            lock (opLock)
            {
                // ToList collects the matching ids first because Remove edits InternalShares
                // during the loop. The nested lock is re-entrant.
                foreach (var id in GetShareIds(sharePath).ToList())
                {
                    Remove(id);
                }
            }


        }

        /// <summary>
        /// Clears the <see cref="cySharesList"/> class.
        /// </summary>
        public void Clear()
        {
            lock (opLock)
            {
                InternalShares.Clear();
                Mapings.Clear();
            }
        }

        /// <summary>
        /// Verify if the client have access read/write permission to the share root directory.
        /// </summary>
        /// <remarks>Fires the <see cref="OnVerifyAccess"/> event.</remarks>
        public void VerifyAccess(string fileName, FileAccess access, SharedLib.Dispatcher.IMessageDispatcher dispatcher, FileMode mode = FileMode.Open)
        {
            bool sucess = false;
            // Any requested write, or a mode that can create or truncate, is checked as ReadWrite;
            // everything else is checked as Read. For example, Read access with FileMode.Append
            // still needs a share granting ReadWrite.
            bool isWrite = (access & FileAccess.Write) == FileAccess.Write;
            bool isWriteMode = mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.Append || mode == FileMode.CreateNew || mode == FileMode.OpenOrCreate || mode == FileMode.Truncate;
            
            if (isWrite || isWriteMode)
            {
                access = FileAccess.ReadWrite;
            }
            else
            {
                access = FileAccess.Read;
            }

            lock (opLock)
            {
                foreach (var share in InternalShares)
                {
                    // Relative names are resolved against the current directory. Names starting
                    // with "UNC" are left as they are.
                    if (!Path.IsPathRooted(fileName) && !fileName.StartsWith("UNC", StringComparison.InvariantCultureIgnoreCase))
                    {
                        fileName = Path.Combine(Environment.CurrentDirectory, fileName);
                    }
                    // Both the file name and the share path go through cyPath.ToUNCFileName,
                    // environment expansion and dot-segment resolution before comparison. So
                    // "C:\Share\..\Other" does not match the root "C:\Share".
                    string cleanFileName = NormalizeSegments(Environment.ExpandEnvironmentVariables(cyPath.ToUNCFileName(fileName)));
                    string shareRootName = NormalizeSegments(Environment.ExpandEnvironmentVariables(cyPath.ToUNCFileName(share.Value)));
                    cyAccessList accessList = Mapings[share.Key];
                    // A share path of "*" matches any file. The first share whose root, dispatcher
                    // and access all match ends the search.
                    if (share.Value == "*" || IsWithinRoot(cleanFileName, shareRootName))
                    {
                        if (accessList.AllowAny || accessList.Contains(dispatcher))
                        {
                            // HasFlag means a ReadWrite share satisfies a Read check, but a Read
                            // share fails a ReadWrite check.
                            if (accessList.Access.HasFlag(access))
                            {
                                sucess = true;
                                break;
                            }
                        }
                    }
                }
            }

            // The event is raised for both granted and denied requests, before the exception is
            // thrown. It receives the name after relative resolution.
            RaiseVerifyAccessRequestEvent(fileName, access, mode, dispatcher, sucess);

            if (!sucess)
            {
                throw new UnauthorizedAccessException("Access denied.", new Win32Exception(Win32Exceptions.ERROR_ACCESS_DENIED));
            }
        }

        /// <summary>
        /// Gets the access list for the specified share.
        /// </summary>
        /// <param name="shareId">The share id to get.</param>
        /// <returns>The given <see cref="cyAccessList"/> for the share id provided.</returns>
        /// <exception cref="KeyNotFoundException">Thrown if the specified id does not exists.</exception>
        public cyAccessList GetAccessList(int shareId)
        {
            lock (opLock)
            {
                return Mapings[shareId];
            }
        }

        /// <summary>
        /// Sets the access list for the specified share.
        /// </summary>
        /// <param name="shareId">The share id to set.</param>
        /// <param name="accessList">The <see cref="cyAccessList"/> for the share id provided.</param>
        public void SetAccessList(int shareId, cyAccessList accessList)
        {
            lock (opLock)
            {
                Mapings[shareId] = accessList;
            }
        }

        /// <summary>
        /// Returns a boolean value to indicate if a given share id exists.
        /// </summary>
        /// <param name="shareId">The share id to check.</param>
        /// <returns>True if the specified share id exists; otherwise false.</returns>
        public bool HasShareId(int shareId)
        {
            lock (opLock)
            {
                return InternalShares.ContainsKey(shareId);
            }
        }

        /// <summary>
        /// Get the share id of the given path.
        /// </summary>
        /// <param name="path">The path to get the share id for.</param>
        /// <returns>The share id for the given path</returns>
        /// <exception cref="ArgumentException">Thrown if the share path was not found.</exception>
        public int GetShareId(string path)
        {
            lock (opLock)
            {
                foreach (var sh in InternalShares)
                {
                    // Case-insensitive exact match on the stored path; the first matching share
                    // wins.
                    if (string.Compare(path, sh.Value, true) == 0)
                        return sh.Key;
                }
                throw new ArgumentException("Specifed share not found", "Path");
            }
        }

        /// <summary>
        /// Returns a boolean value to indicate if a given file exists in any of the <see cref="cySharesList"/> entries.
        /// </summary>
        /// <param name="path">The path to verify.</param>
        public bool IsPathPresent(string path)
        {
            lock (opLock)
            {
                return GetShareIds(path).Count() > 0;
            }
        }

        #endregion
        #region Private Methods

        private int GetIdForPath()
        {
            // Callers hold opLock, which keeps the ids unique.
            return pathInternalId++;
        }

        /// <summary>
        /// Resolves '.' and '..' segments and repeated separators of the given path.
        /// </summary>
        private static string NormalizeSegments(string path)
        {
            // Example: "C:\a\.\b\..\c" becomes "C:\a\c". Leading empty segments are kept, so
            // "\\srv\share\x" stays "\\srv\share\x". Empty segments after the first real one are
            // dropped, so "C:\a\\b" becomes "C:\a\b".
            var result = new List<string>();
            foreach (var part in path.Split('\\', '/'))
            {
                if (part.Length == 0)
                {
                    if (result.Any(p => p.Length > 0))
                        continue;
                    result.Add(part);
                    continue;
                }
                // Segments made only of dots and spaces are dropped. If such a segment is two or
                // more characters long after trimming spaces, as ".." is, it also removes the
                // previous segment.
                if (part.Trim(' ', '.').Length == 0)
                {
                    if (part.TrimEnd(' ', '.').Length == 0 && part.Trim(' ').Length >= 2)
                    {
                        // Leading empty segments are never popped, so ".." cannot climb above the
                        // "\\" prefix.
                        if (result.Count > 0 && result[result.Count - 1].Length > 0)
                            result.RemoveAt(result.Count - 1);
                    }
                    continue;
                }
                result.Add(part);
            }
            return string.Join("\\", result);
        }

        /// <summary>
        /// Determines if the given path is the root or lies below it.
        /// </summary>
        private static bool IsWithinRoot(string path, string root)
        {
            // Requiring a separator after the root keeps "C:\Share2\f" outside the root
            // "C:\Share".
            if (string.Equals(path, root, StringComparison.InvariantCultureIgnoreCase))
                return true;
            string prefix = root.EndsWith("\\", StringComparison.Ordinal) ? root : root + "\\";
            return path.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Gets the ids for the specifed path.
        /// </summary>
        /// <param name="sharePath">The share path to get the ids for.</param>
        /// <returns>The internal collection of ids.</returns>
        private IEnumerable<int> GetShareIds(string sharePath)
        {
            lock (opLock)
            {
                // Case-insensitive exact match with no normalisation, so "C:\a\" and "C:\a" do not
                // match.
                return InternalShares.Where(sh => string.Compare(sh.Value, sharePath, true) == 0).Select(sh => sh.Key);

            }
        }

        /// <summary>
        /// Raises the verify access request event if the event is configured or can be processed.
        /// </summary>
        private void RaiseVerifyAccessRequestEvent(string path, FileAccess access, FileMode mode, SharedLib.Dispatcher.IMessageDispatcher dispatcher, bool sucess = true)
        {
            // Copying the delegate first stops a concurrent unsubscribe from nulling it between
            // the check and the call.
            var @event = OnVerifyAccess;
            if (@event != null)
            {
                var arg = new VerifyAccessEventArgs(path, dispatcher, access, mode, sucess);
                foreach (VerifyAccessDelegate del in @event.GetInvocationList())
                {
                    // Each handler is started separately, so a slow or failing handler does not
                    // delay the access check. Exceptions surface in EndInvoke and are only traced.
                    del.BeginInvoke(this, arg, (result) =>
                    {
                        try
                        {
                            ((VerifyAccessDelegate)result.AsyncState).EndInvoke(result);
                        }
                        catch (Exception ex)
                        {
                            TraceWriter.WriteLine("cyClone:OnVerifyAccess event handler error", ex);
                        }
                    }, del);
                }
            }
        }
        #endregion
    }
}

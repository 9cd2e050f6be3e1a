/*
 * Plain data holders: a post with its category and creation time, and a versioned manifest listing
 * files by path, SHA-256 hash and size.
 */
using System;
using System.Collections.Generic;

namespace LanroFen
{
    public sealed class PostItem
    {
        public string Title;
        public string Slug;
        public string Thumbnail;
        public DateTime Created;
        public int Category;
        public string CategoryName;

        /// <summary>
        /// The "/" in the format is the current culture's date separator, not always a slash.
        /// </summary>
        public string DateLabel { get { return Created.ToString("dd/MM/yy"); } }
    }

    public sealed class ManifestEntry
    {
        public string Path;
        public string Sha256;
        public long Size;
    }

    public sealed class Manifest
    {
        public string Version;
        public List<ManifestEntry> Files = new List<ManifestEntry>();
    }
}

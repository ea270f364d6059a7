using Lucene.Net.Analysis;
using Lucene.Net.Analysis.CharFilters;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.IO;

namespace ALDAVAN.Search.Service.Analyzers
{
    /// <summary>
    /// Each instance owns one index directory, named from its cultures joined by "_", plus a lazily
    /// created analyzer and a shared reader.
    /// </summary>
    public abstract partial class AnalyzerBase : IAnalyzer
    {
        /// <summary>
        /// These locks are static, so creation is serialized across all analyzer instances, not per
        /// instance.
        /// </summary>
        private static Object _FSDirCreatingLock = new Object();
        private static Object _analyzerCreatingLock = new object();
        private static Object _readerCreatingLock = new object();
        private FSDirectory _FSDirectory = null;
        private Lucene.Net.Analysis.Analyzer _analyzer = null;
        private IndexReader _indexReader = null;
        private DateTime _lastReOpen = DateTime.MinValue;
        private const int _reOpenMinutes = 0;
        public abstract string[] SupportedCulture
        {
            get;
        }

        protected FSDirectory GetDirectory()
        {
            if (_FSDirectory == null)
            {
                lock (_FSDirCreatingLock)
                {
                    if (_FSDirectory == null)
                    {
                        // For example, cultures { "zh-CN" } give the folder Index_Data/zh-CN under
                        // the plugin path.
                        _FSDirectory = FSDirectory.Open(Path.Combine(PluginBase.GetPath<SearchPlug>(), "Index_Data", String.Join("_", SupportedCulture)));
                    }
                }
            }
            return _FSDirectory;
        }
        protected virtual Lucene.Net.Analysis.Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
        public Lucene.Net.Analysis.Analyzer GetAnalyzer()
        {
            if (_analyzer == null)
            {
                lock (_analyzerCreatingLock)
                {
                    if (_analyzer == null)
                    {
                        _analyzer = CreateAnalyzer();
                    }
                }
            }
            return _analyzer;
        }
        /// <summary>
        /// Returns null when the index folder does not exist or holds no index yet, so callers must
        /// handle a missing index. A reader comes with a reference that the caller releases with
        /// DecRef, so a reopen on another request does not close it under a running search.
        /// </summary>
        public IndexReader GetIndexReader()
        {
            if (_indexReader == null)
            {
                var dir = GetDirectory();
                // Refresh clears cached file-system state, so an index folder created since the
                // last check is seen.
                dir.Directory.Refresh();
                if (dir.Directory.Exists)
                {
                    try
                    {
                        lock (_readerCreatingLock)
                        {
                            if (_indexReader == null)
                            {
                                _indexReader = Lucene.Net.Index.DirectoryReader.Open(dir, 2);
                            }
                        }
                    }
                    catch (IndexNotFoundException)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            // A stale reader is reopened as soon as the index changed, so a search sees the
            // latest commit. The check runs under the lock, since a reopen on another request
            // closes the reader it replaces.
            bool isCurrent;
            lock (_readerCreatingLock)
            {
                isCurrent = (_indexReader as DirectoryReader).IsCurrent();
            }
            if (!isCurrent)
            {
                if ((DateTime.Now - _lastReOpen).TotalMinutes >= _reOpenMinutes)
                {
                    lock (_readerCreatingLock)
                    {
                        // Checked again under the lock so that only one thread swaps the reader.
                        if (!(_indexReader as DirectoryReader).IsCurrent())
                        {
                            _lastReOpen = DateTime.Now;
                            // OpenIfChanged returns null when nothing changed. The old reader
                            // gives up this object's reference only after a new one exists, and
                            // closes when the searches still on it release theirs.
                            var newReader = Lucene.Net.Index.DirectoryReader.OpenIfChanged(_indexReader as DirectoryReader);
                            if (newReader != null)
                            {
                                _indexReader.Dispose();
                                _indexReader = newReader;
                            }
                        }
                    }
                }
            }
            lock (_readerCreatingLock)
            {
                _indexReader.IncRef();
                return _indexReader;
            }
        }
    }
}

using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Easy.EnumerableExtend;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System.Linq;

namespace ALDAVAN.Search.Service.Analyzers
{
    /// <summary>
    /// Owns one Lucene index per culture group. The directory, analyzer, reader and writer are each
    /// created on first use and then kept for the object's lifetime.
    /// </summary>
    public abstract class AnalyzerBase : IAnalyzer
    {
        private FSDirectory _FSDirectory;
        private Analyzer _analyzer;
        private IndexReader _indexReader;
        private IndexWriter _indexWriter;
        public abstract string[] SupportedCulture { get; }
        protected FSDirectory GetDirectory()
        {
            // The folder name joins the supported cultures with "_". For example, { "zh-CN" }
            // gives Index_Data/zh-CN under the plugin path.
            return _FSDirectory ?? (_FSDirectory = FSDirectory.Open(Path.Combine(PluginBase.GetPath<SearchPlug>(), "Index_Data", string.Join("_", SupportedCulture))));
        }
        protected virtual Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
        public Analyzer GetAnalyzer()
        {
            return _analyzer ?? (_analyzer = CreateAnalyzer());
        }

        /// <summary>
        /// Returns null when the folder is missing or holds no index yet. The cached reader is a
        /// snapshot and does not see commits made after it was opened.
        /// </summary>
        public IndexReader GetIndexReader()
        {
            try
            {
                if (_indexReader != null)
                {
                    return _indexReader;
                }
                var dir = GetDirectory();
                if (!dir.Directory.Exists)
                {
                    return null;
                }
                _indexReader = DirectoryReader.Open(dir);
                return _indexReader;
            }
            catch (IndexNotFoundException)
            {
                return null;
            }
        }
        /// <summary>
        /// Only one writer is cached. Lucene allows one open writer per directory, so a second
        /// writer on the same folder fails to get the lock.
        /// </summary>
        public IndexWriter GetIndexWriter()
        {

            if (_indexWriter != null)
            {
                return _indexWriter;
            }
            Lucene.Net.Store.FSDirectory directory = GetDirectory();

            var analyzer = GetAnalyzer();
            IndexWriterConfig config = new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer);

            _indexWriter = new IndexWriter(directory, config);
            return _indexWriter;
        }
        bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs once. Reader and writer are closed before the analyzer and directory they depend
        /// on.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _indexReader?.Dispose();
            _indexWriter?.Dispose();
            _analyzer?.Dispose();
            _FSDirectory?.Dispose();
            _disposed = true;
        }
    }
}

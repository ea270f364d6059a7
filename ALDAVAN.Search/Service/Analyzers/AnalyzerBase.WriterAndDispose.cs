/*
 * Gives each culture analyzer one lazily created Lucene IndexWriter over its directory and
 * analyzer, and releases the reader, writer, analyzer and directory on disposal.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System.Linq;

namespace ALDAVAN.Search.Service.Analyzers
{
    public abstract partial class AnalyzerBase : IAnalyzer
    {
        private IndexWriter _indexWriter;
        /// <summary>
        /// The first call builds the writer with LUCENE_48 settings; later calls return that same
        /// instance. Dispose closes it, so callers share it and should not dispose it themselves.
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
        /// Runs once, because the flag turns later calls into no-ops. The writer is disposed before
        /// the directory it writes to, since closing the writer still uses that directory.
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

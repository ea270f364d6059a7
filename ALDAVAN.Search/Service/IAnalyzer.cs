/*
 * Contract for a per-culture search analyzer: the cultures it serves, its Lucene writer, reader
 * and analyzer, and disposal of all of them.
 */
using System;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service
{
    public interface IAnalyzer : IDisposable
    {
        string[] SupportedCulture { get; }
        IndexWriter GetIndexWriter();
        IndexReader GetIndexReader();
        Analyzer GetAnalyzer();
    }
}

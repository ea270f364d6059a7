/*
 * Keeps web pages in Lucene indexes, one per culture obtained from the analyzer manager, each page
 * keyed by its host plus path and query. Index and Remove open the writer of the page's own
 * culture and commit at once, so both must see the same Culture value for a page. Search and
 * GetByUrlStartsWith query every culture's index, limited to one host, and release each reader
 * with DecRef when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Easy.Extend;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// Lucene search: each web page goes to the index of its culture, keyed by host and path;
    /// a search looks through every culture's index.
    /// </summary>
    public class SearchService : ISearchService
    {
        /// <summary>
        /// Untokenized, unstored key field of host plus path and query, used only to find a
        /// document again for replacement or deletion.
        /// </summary>
        private const string IDField = "ID";
        /// <summary>
        /// Fields the user's query is matched against, each analyzed as text.
        /// </summary>
        private static readonly string[] SearchFields = { nameof(WebPage.Title), nameof(WebPage.KeyWords), nameof(WebPage.MetaDescription) };
        private readonly IAnalyzerManger _analyzerManager;
        public SearchService(IAnalyzerManger analyzerManager)
        {
            _analyzerManager = analyzerManager;
        }

        public void Index(WebPage webPage)
        {
            var document = new Document
            {
                new StringField(IDField, webPage.Host + webPage.PathAndQuery, Field.Store.NO),
                new StringField(nameof(WebPage.Host), webPage.Host, Field.Store.YES),
                new StringField(nameof(WebPage.PathAndQuery), webPage.PathAndQuery, Field.Store.YES),
                new StoredField(nameof(WebPage.Culture), webPage.Culture ?? string.Empty),
                new TextField(nameof(WebPage.Title), webPage.Title ?? string.Empty, Field.Store.YES),
                new TextField(nameof(WebPage.KeyWords), webPage.KeyWords ?? string.Empty, Field.Store.YES),
                new TextField(nameof(WebPage.MetaDescription), webPage.MetaDescription ?? string.Empty, Field.Store.YES),
                new StoredField(nameof(WebPage.Lastmod), webPage.Lastmod.Ticks)
            };
            var writer = _analyzerManager.Get(webPage.Culture).GetIndexWriter();
            // UpdateDocument deletes any document with the same key before adding, so crawling a
            // page again replaces it instead of duplicating it.
            writer.UpdateDocument(new Term(IDField, webPage.Host + webPage.PathAndQuery), document);
            writer.Commit();
        }

        public void Remove(WebPage webPage)
        {
            var writer = _analyzerManager.Get(webPage.Culture).GetIndexWriter();
            // Only the index of the given culture is touched; a copy indexed under another culture
            // stays.
            writer.DeleteDocuments(new Term(IDField, webPage.Host + webPage.PathAndQuery));
            writer.Commit();
        }

        public IEnumerable<WebPage> Search(string host, string q, Pagin pagination)
        {
            var hits = new List<Tuple<float, WebPage>>();
            // RecordCount is reset before the empty-query return, so an empty search reports zero
            // hits.
            pagination.RecordCount = 0;
            if (q.IsNullOrWhiteSpace())
            {
                return new WebPage[0];
            }
            // Pages are cut only after merging, so each index must return enough hits to fill
            // every page up to the requested one. PageIndex 2 with PageSize 10 asks each index for
            // 30 hits, then skips 20 and takes 10 of the merged list.
            int top = (pagination.PageIndex + 1) * pagination.PageSize;
            foreach (var analyzer in _analyzerManager.GetAll())
            {
                var reader = analyzer.GetIndexReader();
                try
                {
                    var parser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48, SearchFields, analyzer.GetAnalyzer());
                    // Escaping makes Lucene syntax characters in the user's text match literally
                    // instead of forming operators.
                    var keyWordsQuery = parser.Parse(QueryParserBase.Escape(q));
                    if (reader == null || keyWordsQuery == null)
                    {
                        continue;
                    }
                    // Host is an untokenized field, so this term matches only the exact host
                    // string the page was indexed with.
                    var query = new BooleanQuery
                    {
                        { new TermQuery(new Term(nameof(WebPage.Host), host)), Occur.MUST },
                        { keyWordsQuery, Occur.MUST }
                    };
                    var searcher = new IndexSearcher(reader);
                    var topDocs = searcher.Search(query, top);
                    // The total adds up every index's full hit count, not just the hits fetched.
                    pagination.RecordCount += topDocs.TotalHits;
                    hits.AddRange(topDocs.ScoreDocs.Select(m => Tuple.Create(m.Score, ToWebPage(searcher.Doc(m.Doc)))));
                }
                finally
                {
                    reader?.DecRef();
                }
            }
            // Scores from different indexes are compared directly when merging.
            return hits.OrderByDescending(m => m.Item1)
                .Skip(pagination.PageIndex * pagination.PageSize)
                .Take(pagination.PageSize)
                .Select(m => m.Item2)
                .ToList();
        }

        /// <summary>
        /// The words of q as the current culture's analyzer cuts them, each once.
        /// </summary>
        public List<string> ParseKeyWords(string q)
        {
            var keyWords = new List<string>();
            if (q.IsNullOrWhiteSpace())
            {
                return keyWords;
            }
            using (var tokenStream = _analyzerManager.Get().GetAnalyzer().GetTokenStream(nameof(WebPage.Title), q))
            {
                var term = tokenStream.AddAttribute<ICharTermAttribute>();
                // Lucene's token stream contract needs Reset before the first IncrementToken and
                // End after the last; the using block then disposes the stream.
                tokenStream.Reset();
                while (tokenStream.IncrementToken())
                {
                    var word = term.ToString();
                    // Duplicates are dropped in first-seen order, e.g. "red car red" gives red,
                    // car when the analyzer keeps the words as written.
                    if (!keyWords.Contains(word))
                    {
                        keyWords.Add(word);
                    }
                }
                tokenStream.End();
            }
            return keyWords;
        }

        public IEnumerable<WebPage> GetByUrlStartsWith(string host, string path)
        {
            var webPages = new List<WebPage>();
            foreach (var analyzer in _analyzerManager.GetAll())
            {
                var reader = analyzer.GetIndexReader();
                if (reader == null)
                {
                    continue;
                }
                var query = new BooleanQuery
                {
                    { new TermQuery(new Term(nameof(WebPage.Host), host)), Occur.MUST },
                    { new PrefixQuery(new Term(nameof(WebPage.PathAndQuery), path)), Occur.MUST }
                };
                try
                {
                    var searcher = new IndexSearcher(reader);
                    // MaxDoc is at least the number of live documents, so every match is returned;
                    // Max keeps the count at least 1 when the index is empty.
                    var topDocs = searcher.Search(query, Math.Max(1, reader.MaxDoc));
                    webPages.AddRange(topDocs.ScoreDocs.Select(m => ToWebPage(searcher.Doc(m.Doc))));
                }
                finally
                {
                    reader.DecRef();
                }
            }
            return webPages;
        }

        private static WebPage ToWebPage(Document document)
        {
            // Lastmod is read back from the stored ticks; a null value from GetInt64Value gives 0
            // ticks, i.e. DateTime.MinValue.
            return new WebPage
            {
                Host = document.Get(nameof(WebPage.Host)),
                PathAndQuery = document.Get(nameof(WebPage.PathAndQuery)),
                Culture = document.Get(nameof(WebPage.Culture)),
                Title = document.Get(nameof(WebPage.Title)),
                KeyWords = document.Get(nameof(WebPage.KeyWords)),
                MetaDescription = document.Get(nameof(WebPage.MetaDescription)),
                Lastmod = new DateTime(document.GetField(nameof(WebPage.Lastmod)).GetInt64Value() ?? 0)
            };
        }
    }
}

/*
 * Analyzer registered for en-US only, tokenizing with Lucene's StandardAnalyzer at LUCENE_48.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class EnglishAnalyzer : AnalyzerBase
    {
        public override string[] SupportedCulture => new[] { "en-US" };
        protected override Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

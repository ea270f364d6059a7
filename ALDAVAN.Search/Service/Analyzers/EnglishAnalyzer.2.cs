/*
 * Handles en-US. The base class keeps the index in a folder named by that code, and text is
 * tokenized with Lucene's StandardAnalyzer.
 */
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class EnglishAnalyzer : AnalyzerBase
    {
        public override string[] SupportedCulture
        {
            get
            {
                return new string[] { "en-US" };
            }
        }
        protected override Lucene.Net.Analysis.Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

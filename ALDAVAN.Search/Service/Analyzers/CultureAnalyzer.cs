/*
 * Generic analyzer for whatever culture code the constructor receives, tokenizing with
 * StandardAnalyzer. SupportedCulture builds a fresh one-element array from CultureCode on each
 * read, so changing the property changes the reported culture.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class CultureAnalyzer : AnalyzerBase
    {
        public CultureAnalyzer(string cultureCode)
        {
            CultureCode = cultureCode;
        }
        public string CultureCode { get; set; }

        public override string[] SupportedCulture => new[] { CultureCode };

        protected override Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

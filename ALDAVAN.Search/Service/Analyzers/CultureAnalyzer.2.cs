/*
 * Handles any single culture code given at construction, using Lucene's StandardAnalyzer.
 */
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class CultureAnalyzer : AnalyzerBase
    {
        public CultureAnalyzer(string cultureCode)
        {
            CultureCode = cultureCode;

        }
        /// <summary>
        /// The code names the base class's index folder, which is opened once and kept, so changing
        /// it later does not move an already opened index.
        /// </summary>
        public string CultureCode { get; set; }
        public override string[] SupportedCulture
        {
            get
            {
                return new string[] { CultureCode };
            }
        }
        protected override Lucene.Net.Analysis.Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

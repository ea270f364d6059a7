/*
 * Handles zh-TW with the same SmartChineseAnalyzer as zh-CN, but in a separate index folder named
 * by its own code.
 */
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class TraditionalChineseAnalyzer : AnalyzerBase
    {
        public override string[] SupportedCulture
        {
            get
            {
                return new string[] { "zh-TW" };
            }
        }

        protected override Lucene.Net.Analysis.Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Cn.Smart.SmartChineseAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

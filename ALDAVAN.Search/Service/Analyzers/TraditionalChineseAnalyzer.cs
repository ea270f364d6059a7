/*
 * Analyzer for zh-TW content. It uses the same SmartChineseAnalyzer as zh-CN, so traditional text
 * is segmented by that analyzer.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class TraditionalChineseAnalyzer : AnalyzerBase
    {
        public override string[] SupportedCulture => new[] { "zh-TW" };

        protected override Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Cn.Smart.SmartChineseAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

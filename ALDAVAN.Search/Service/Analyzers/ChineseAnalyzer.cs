/*
 * Analyzer for zh-CN content. SmartChineseAnalyzer splits Chinese text, which has no spaces, into
 * words.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class ChineseAnalyzer : AnalyzerBase
    {
        public override string[] SupportedCulture => new[] { "zh-CN" };

        protected override Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Cn.Smart.SmartChineseAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

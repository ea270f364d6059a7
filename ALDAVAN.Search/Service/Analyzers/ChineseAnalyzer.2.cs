/*
 * Handles zh-CN. The base class keeps the index in a folder named by that code, and text is split
 * with Lucene's SmartChineseAnalyzer.
 */
using Lucene.Net.Util;

namespace ALDAVAN.Search.Service.Analyzers
{
    public class ChineseAnalyzer : AnalyzerBase
    {
        public override string[] SupportedCulture
        {
            get
            {
                return new string[] { "zh-CN" };
            }
        }
        protected override Lucene.Net.Analysis.Analyzer CreateAnalyzer()
        {
            return new Lucene.Net.Analysis.Cn.Smart.SmartChineseAnalyzer(LuceneVersion.LUCENE_48);
        }
    }
}

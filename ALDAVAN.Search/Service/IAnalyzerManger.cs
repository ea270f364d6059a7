/*
 * Looks up analyzers: a default one, one by culture code, or all of them.
 */
using System.Collections.Generic;
using Lucene.Net.Analysis;

namespace ALDAVAN.Search.Service
{
    public interface IAnalyzerManger
    {
        IAnalyzer Get();
        IAnalyzer Get(string culture);
        IEnumerable<IAnalyzer> GetAll();
    }
}

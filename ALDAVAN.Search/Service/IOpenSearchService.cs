/*
 * Produces the OpenSearch description XML that the OpenSearch action returns.
 */
using Microsoft.AspNetCore.Http;
using ALDAVAN.Search.Models;

namespace ALDAVAN.Search.Service
{
    public interface IOpenSearchService
    {
        string GetOpenSearchXML();
    }
}

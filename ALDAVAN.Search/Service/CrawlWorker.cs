/*
 * Hosted background loop that waits for the next crawl task and crawls it, one at a time, until
 * the host stops. Each task gets its own service scope, so the crawler and its HttpClient are
 * resolved fresh and disposed with the scope.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ALDAVAN.Search.Service
{
    /// <summary>
    /// Background worker: takes each queued crawl task and runs the crawler on it.
    /// </summary>
    internal class CrawlWorker : BackgroundService
    {
        private readonly ICrawlQueue _crawlQueue;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<CrawlWorker> _logger;
        public CrawlWorker(ICrawlQueue crawlQueue, IServiceScopeFactory serviceScopeFactory, ILogger<CrawlWorker> logger)
        {
            _crawlQueue = crawlQueue;
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // Waits until a task is queued. On shutdown ReadAsync throws
                // OperationCanceledException, which ends the loop and the method.
                var task = await _crawlQueue.PopCrawlTask(stoppingToken);
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    try
                    {
                        var results = await scope.ServiceProvider.GetRequiredService<ICrawler>().CrawlPageAsync(task.Host, task.Url);
                        _logger.LogInformation("Crawled {Url} of {Host}: {Count} pages.", task.Url, task.Host, results.Count());
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and not rethrown, so one bad crawl does not stop the
                        // worker.
                        _logger.LogError(ex, "Crawl of {Url} on {Host} failed.", task.Url, task.Host);
                    }
                }
            }
        }
    }
}

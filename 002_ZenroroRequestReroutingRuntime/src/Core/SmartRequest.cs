/*
 * Base class for requests that retry themselves. SendAsync calls the subclass's OnSendAsync and
 * passes each result to RequestHandler.Notify. It stops at the first result that is not a failure,
 * or after MaxAttempts tries, and rebuilds the UnityWebRequest after each failure. As a
 * CustomYieldInstruction, a coroutine can yield on the object until SendAsync finishes.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenroro.RequestRerouting.Runtime.Core
{
    [PublicAPI]
    public abstract class SmartRequest : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// True only while SendAsync runs; it drives keepWaiting and the unlimited retry loop.
        /// </summary>
        protected bool _inProgress;

        protected UnityWebRequest Request { get; set; }

        public string Id { get; }

        public string BaseUrl { get; private set; }

        public int MaxAttempts { get; private set; }

        public RequestResultInfo ResultInfo { get; private set; }

        protected SmartRequest(string baseUrl, int maxAttempts)
        {
            Id = Guid.NewGuid().ToString();
            BaseUrl = baseUrl;
            Request = new UnityWebRequest(BaseUrl);
            MaxAttempts = maxAttempts;
        }

        ~SmartRequest()
        {
            Dispose();
        }

        public override bool keepWaiting => _inProgress;

        public async Task<RequestResultInfo> SendAsync(AsyncToken token = new AsyncToken())
        {
            _inProgress = true;
            ResultInfo = new RequestResultInfo(Id, RequestResult.Failure, BaseUrl, "Unknown", "No reason given...");

            // Zero or a negative value means retry with no limit until an attempt does not fail.
            if (MaxAttempts <= 0)
            {
                while (_inProgress)
                {
                    ResultInfo = await OnSendAsync(token);
                    RequestHandler.Notify(ResultInfo);
                    if (ResultInfo.Result != RequestResult.Failure) break;
                    await RegenRequestAsync();
                }
            }
            else
            {
                // Example: with MaxAttempts 3, the results failure, failure, success give three
                // sends and two rebuilds. Three failures give three rebuilds and return the last
                // failure.
                for (var i = 0; i < MaxAttempts; i++)
                {
                    ResultInfo = await OnSendAsync(token);
                    RequestHandler.Notify(ResultInfo);
                    if (ResultInfo.Result != RequestResult.Failure) break;
                    await RegenRequestAsync();
                }
            }

            _inProgress = false;
            return ResultInfo;
        }

        /// <summary>
        /// A Warning result stops retries but does not count as success here.
        /// </summary>
        public bool DidSucceed() => ResultInfo?.Result == RequestResult.Success;

        private async Task RegenRequestAsync()
        {
            // Wait for Request to have finished processing...
            Request.Abort();

            while (!Request.isDone) await Task.Yield();

            // The url and method are read before Dispose because the replacement request is built
            // from them.
            var tempUrl = Request.url;
            var tempMethod = Request.method;

            Request.Dispose();
            Request = new UnityWebRequest(tempUrl, tempMethod);
        }

        protected virtual async Task<RequestResultInfo> OnSendAsync(AsyncToken token = default) => null;

        public void Dispose() => Request.Dispose();
    }
}

/*
 * Turns contact-us topics and personal titles into drop-down items. Each list is read from the
 * LocalMachine blob cache; only when that key is missing or expired is it fetched from the lookup
 * service and cached for one day. A response is cached only if it holds at least one item, so an
 * empty list is fetched again on the next call. Topics are filtered on their pharmacy flag, and
 * for both lists each item maps Code to Id and Name to Title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Helpers;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Services;
using MvvmCross.Logging;

namespace Renroren.Managers
{
    public class LookupManager : BaseManager, ILookupManager
    {
        private readonly ILookupService _lookupService;
        private readonly IMvxLog _log;
        public LookupManager(IUserSettings userSettings, ILookupService service, IMvxLog log) : base(userSettings)
        {
            _lookupService = service;
            _log = log;
        }

        public async Task<IList<DropDownItem>> GetTopicsAsync(bool isPharmacyRelated)
        {
            TopicsResponse response = null;
            try
            {
                // Akavache's GetObject throws KeyNotFoundException for a missing or expired key,
                // so the catch below is the fetch path. Any other exception leaves this method.
                response = await BlobCache.LocalMachine.GetObject<TopicsResponse>(
                    CacheKey.ContactUsTopics.ToString()).ConfigureAwait(false);
            }
            catch (KeyNotFoundException ex)
            {
                // The connectivity check runs only when the cache has no topics; cached topics are
                // served offline.
                CheckThrowNotConnectedException();

                response = await _lookupService.GetTopicsAsync().ConfigureAwait(false);

                if (response?.Topics != null && response.Topics.Any())
                {
                    await BlobCache.LocalMachine.InsertObject(CacheKey.ContactUsTopics.ToString(),
                        response, DateTimeOffset.Now.AddDays(1)).ConfigureAwait(false);
                }
            }

            // Keeps topics whose flag equals the argument. For example, false returns only the
            // topics that are not pharmacy-related, in the order they were received.
            return response.Topics.Where(t => t.IsPharmacyRelated == isPharmacyRelated)
                .Select(t => new DropDownItem { Id = t.Code, Title = t.Name }).ToList();
        }

        public async Task<IList<DropDownItem>> GetTitlesAsync()
        {
            TitlesResponse response = null;
            try
            {
                response = await BlobCache.LocalMachine.GetObject<TitlesResponse>(
                    CacheKey.Titles.ToString()).ConfigureAwait(false);
            }
            catch (KeyNotFoundException ex)
            {
                CheckThrowNotConnectedException();

                response = await _lookupService.GetTitlesAsync().ConfigureAwait(false);

                if (response?.Titles != null && response.Titles.Any())
                {
                    await BlobCache.LocalMachine.InsertObject(CacheKey.Titles.ToString(),
                        response, DateTimeOffset.Now.AddDays(1)).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from the cache read reach this handler. Anything thrown inside
                // the KeyNotFoundException handler, such as a service failure, propagates without
                // being logged here.
                _log.Trace("{0}", ex.Message);
                throw;
            }

            // Every title is kept, with no filtering, in the order it arrived.
            return response.Titles.Select(t => new DropDownItem { Id = t.Code, Title = t.Name }).ToList();
        }
    }
}

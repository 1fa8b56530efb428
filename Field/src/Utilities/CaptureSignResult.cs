/*
 * Bundles the three lists that a capture sign lookup returns: the signs, the cached capture items
 * and the capture actions still in the outbox.
 */
using System.Collections.Generic;
using Field.Caching.Synchronization;
using Field.Service;
using Field.ViewModels;

namespace Field.Utilities
{
    public class CaptureSignResult
    {
        public List<RegistrationSign> Signs;
        public List<APP_CaptureCompactItem> CaptureItems;
        public List<CaptureAction> OutboxCaptureItems;
    }
}

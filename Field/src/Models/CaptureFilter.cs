/*
 * Keeps only capture items and capture actions of one capture type. The filter always reports that
 * it is filtering, and it does not support sort order.
 */
using System;
using Calbedex.Shared.Util;
using Common.Models;
using Field.Caching;
using Field.Service;
using Field.Utilities;
using Common.ViewModels;
using Field.Caching.Synchronization;

namespace Field.Models
{
    public class CaptureFilter: IItemFilter<APP_CaptureCompactItem>
    {
        public CaptureTypeEnum CaptureType { get; set; }
        public CaptureFilter(CaptureTypeEnum captureType)
        {
            this.CaptureType = captureType;
        }

        public IItemFilter<APP_CaptureCompactItem> Clone()
        {
            return new CaptureFilter(CaptureType);
        }

        /// <summary>
        /// Throws NotSupportedException, so callers must not ask this filter for a sort order.
        /// </summary>
        public SortType GetSortOrder()
        {
            throw new NotSupportedException();
        }

        public bool IncludeItem(APP_CaptureCompactItem item)
        {
            return item.Type == CaptureType;
        }

        public bool IncludeItem(CaptureAction item)
        {
            return item.Type == CaptureType;
        }

        /// <summary>
        /// Returns true whatever excludeFolder is.
        /// </summary>
        public bool IsFiltering(bool excludeFolder = false)
        {
            return true;
        }
    }
}
